/*
 * Reads and writes the settings of the review prompt asynchronously: the texts for each
 * ReviewUiOptions value, a required access count and the delay between prompts. Each setter
 * returns a bool for success.
 */
using System.Threading.Tasks;

namespace CyriLia.Framework.Manager.Review
{
    public interface IApplicationReview
    {
        Task<string> GetValue(ReviewUiOptions uiOption);
        Task<bool> SetValue(ReviewUiOptions uiOption, string value);

        Task<int> GetAccessAppRequired();
        Task<bool> SetAccessAppRequired(int value);

        Task<System.TimeSpan> GetDelayBetweenReviews();
        Task<bool> SetDelayBetweenReviews(System.TimeSpan delay);

    }

    public enum ReviewUiOptions
    {
        Title, Message, ButtonTitleReviewNow, ButtonTitleReviewLater, ButtonTitleNoReview
    }
}
