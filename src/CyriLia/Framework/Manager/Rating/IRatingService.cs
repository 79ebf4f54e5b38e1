/*
 * Asynchronous contract that reads the public and user ratings of an edition and saves a rating
 * given as a string.
 */
using CyriLia.Framework.Model;
using System.Threading.Tasks;

namespace CyriLia.Framework.Manager.Rating
{
	public interface IRatingService
	{
        Task<IRatingModel> PublicRating(IEditionModel model);
        Task<IRatingModel> UserRating(IEditionModel model);
        Task<IRatingModel> Save(IEditionModel model, string ratingValue);
	}
}
