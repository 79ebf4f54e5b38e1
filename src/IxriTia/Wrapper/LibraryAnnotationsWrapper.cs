/*
 * Maps the library API's annotation JSON onto an annotation model and, in Result, turns the JSON's
 * x and y into the model's position. Most properties delegate to the wrapped model, but
 * Publication, X and Y live only on the wrapper, so X and Y take effect only when Result runs.
 * Unlike the Api wrappers, this class carries no IoC registration attribute.
 */
using Newtonsoft.Json;
using System.Threading.Tasks;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Manager.BridgeServices.Wrappers;
using CyriLia.Framework.Model;
using CyriLia.Framework.Repository;

namespace IxriTia.Wrapper
{
    public class LibraryAnnotationsWrapper : IWrapperModel<IAnnotationModel>
    {
        #region propertys

        [JsonIgnore]
        IAnnotationModel Model { get; set; }

        [JsonProperty("id")]
        public int ServerId
        {
            get { return Model.ServerId; }
            set { Model.ServerId = value; }
        }

        [JsonProperty("page")]
        public string PageId
        {
            get { return Model.PageSetId; }
            set { Model.PageSetId = value; }
        }

        /// <summary>
        /// The JSON's publication_id is an int and fills the model's EditionFK, not a content uid
        /// string.
        /// </summary>
        [JsonProperty("publication_id")]
        public int ContentUid
        {
            get { return Model.EditionFK; }
            set { Model.EditionFK = value; }
        }

        [JsonProperty("body")]
        public string Body
        {
            get { return Model.Content; }
            set { Model.Content = value; }
        }

        [JsonProperty("thumb_url")]
        public string Thumb
        {
            get { return Model.ThumbUri; }
            set { Model.ThumbUri = value; }
        }

        [JsonProperty("publication")]
        public object Publication { get; set; }

        [JsonProperty("x")]
        public float X { get; set; }

        [JsonProperty("y")]
        public float Y { get; set; }
        #endregion

        public LibraryAnnotationsWrapper()
        {
            Model = DataSync.InstanceService.Resolve<IAnnotationModel>();

            Model.IgnoreAutoChildrenLoad = true;
        }

        public Task Populate(IAnnotationModel model)
        {
            Model = model;
            return Task.FromResult(0);
        }

        /// <summary>
        /// Builds the position from the wrapper's X and Y, mutating the model on every call. If X
        /// and Y were never set they are 0, which gives the point (0, 0).
        /// </summary>
        public Task<IAnnotationModel> Result()
        {
            float localX = X;
            float localY = Y;

            // Values above 1 fall back to 0.5, the centre; values of 1 or less pass through
            // unchanged. For example, x = 3.0 becomes 0.5.
            if (localX > 1)
                localX = 0.5f;
            if (localY > 1)
                localY = 0.5f;

            // Truncates toward zero: x 0.257 gives 25, and the clamped 0.5 gives 50.
            var XPercent = (int) (localX * 100);
            var YPercent = (int) (localY * 100);

            var CPoint = DataSync.InstanceService.Resolve<ICorePoint>();
            CPoint.X = XPercent;
            CPoint.Y = YPercent;
            CPoint.Percentage = true;

            // The same point object is used as both start and end, so the annotation is a single
            // spot.
            Model.StartPosition = CPoint;
            Model.EndPosition = CPoint;

            Model.CenterXInPercent = localX;
            Model.CenterYInPercent = localY;

            return Task.FromResult(Model);
        }
    }
}
