/*
 * Gives a PaintPolyline its JSON form: the points as [x, y] pairs, the paint through WrapperPaint,
 * and the timestamp. Each property reads or writes the wrapped Model. Deserializing starts from a
 * model whose path and paint are null, so only fields present in the JSON get filled. Mode is not
 * serialized, so a read-back stroke stays Disabled.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace NorvaNex.Wrapper
{
    public class WrapperPaintPolyline
    {
        [JsonIgnore]
        public NorvaNex.Draw.PaintPolyline Model { get; private set; }

        [JsonProperty("points")]
        public List<float[]> Points
        {
            set
            {
                // The first point starts the path and each later one adds a straight segment, so
                // [[0,0],[10,5],[20,0]] becomes MoveTo(0,0), LineTo(10,5), LineTo(20,0).
                var path = new SkiaSharp.SKPath();
                foreach (var point in value)
                {
                    if (path.PointCount == 0)
                    {
                        path.MoveTo(point[0], point[1]);
                    }
                    else 
                    {
                        path.LineTo(point[0], point[1]);
                    }
                }
                Model.Path = path;
            }
            get
            {
                if (Model.Path == null)
                {
                    return null;
                }
                // Returns the path's stored points as new [x, y] arrays, so a path built from
                // points reads back the same list.
                return Model.Path.Points.ToList().Select(p => { return new float[] { p.X, p.Y }; }).ToList();
            }
        }

        [JsonProperty("paint")]
        public WrapperPaint Paint
        {
            get
            {
                if (Model.Paint == null)
                {
                    return null;
                }
                // Each read makes a new wrapper around the same SKPaint.
                return new WrapperPaint(Model.Paint);
            }
            set
            {
                // Takes the SKPaint that the deserialized WrapperPaint built.
                Model.Paint = value.Paint;
            }
        }

        [JsonProperty("timestamp")]
        public long Timestamp
        {
            get
            {
                return Model.Timestamp;
            }
            set
            {
                Model.Timestamp = value;
            }
        }

        public WrapperPaintPolyline()
        {
            Model = new NorvaNex.Draw.PaintPolyline(RichMode.Disabled);
            // The PaintPolyline constructor creates a default path and paint; clearing them means
            // fields missing from the JSON stay null and their getters return null.
            Model.Path = null;
            Model.Paint = null;
        }

        public WrapperPaintPolyline(Draw.PaintPolyline model)
        {
            Model = model;
        }
    }
}
