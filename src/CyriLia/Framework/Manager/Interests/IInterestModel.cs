/*
 * Repository model for interests that adds only a credential level key.
 */
using CyriLia.Framework.Repository;

namespace CyriLia.Framework.Manager.Interests
{
	public interface IInterestModel : IModel, IModelBase
	{
		int CredentialLevelFk { get; set; }	
	}
}
