/*
 * Describes an activity shown in a layer, with its flags, timing, weight and type, and a nested
 * property record that holds a URL, publisher and library ids, and ActivityLayerID.
 */
namespace CyriLia.Framework.Manager.ViewManager
{
    public interface IActivityLayerModel
    {
        int Id { get; set; }
        string Title { get; set; }
        string Description { get; set; }
        bool Assessment { get; set; }
        bool Available { get; set; }
        /// <summary>
        /// CreatedAt is an int here, whereas IActivityModel uses DateTime.
        /// </summary>
        int CreatedAt { get; set; }
        int TimeWindowStart { get; set; }
        int EstimatedDuration { get; set; }
        int Weight { get; set; }
        int LexTypeId { get; set; }
        string LexTypeDescription { get; set; }
        IActivityLayerPropertyModel Properties { get; set; }
        string Status { get; set; }
    	int Index { get; set; }
    }

    public interface IActivityLayerPropertyModel
    {
		int Id { get; set; }
        string Url { get; set; }
        /// <summary>
        /// PublisherId is a string here, whereas IActivityModel uses int.
        /// </summary>
        string PublisherId { get; set; }
        string LibraryId { get; set; }
        int ActivityLayerID { get; set; }
    }
}
