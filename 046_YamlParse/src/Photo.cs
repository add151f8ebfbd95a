/*
 * Wraps a photo map, giving its size, file name, transformation and prints. Transformation and its
 * nested Colorize are built anew from their sub-maps on each property read. Colorize.ToString
 * summarises only the settings that are not defaults. Prints wraps each ":prints" entry in a Print
 * linked back to this Photo.
 */
using System.Collections.Generic;

namespace YamlParse
{
    
    public class Photo
    {
        Dictionary<object, object> _photo;

        public class Transformation
        {
            readonly Dictionary<object, object> _transformation;



            public Transformation(Dictionary<object, object> transformation)
            {
                _transformation = transformation;
            }

            public string Rotation => GetValues.GetValueString(_transformation, ":rotation");
            /// <summary>
            /// Each read builds a new Colorize over the ":colorize" sub-map, so nothing is shared
            /// between reads.
            /// </summary>
            public Colorize colorize => new Colorize(GetValues.SubValues(_transformation, ":colorize"));

            public class Colorize
            {
                Dictionary<object, object> _colorize;

                public Colorize(Dictionary<object, object> colorize)
                {
                    _colorize = colorize;
                }
                string Contrast => GetValues.GetValueString(_colorize, ":contrast");
                string Brightness => GetValues.GetValueString(_colorize, ":brightness");
                string ColorMode => GetValues.GetValueString(_colorize, ":color_mode");

                public override string ToString()
                {
                    var sb = new System.Text.StringBuilder();
                    // A setting is listed only when it is not blank and not "0", each followed by
                    // a space; contrast 10, brightness 0 and mode gray give "C:10 M:gray ".
                    if (!string.IsNullOrWhiteSpace(Contrast) && Contrast != "0") sb.Append("C:" + Contrast + " ");
                    if (!string.IsNullOrWhiteSpace(Brightness) && Brightness != "0") sb.Append("B:" + Brightness + " ");
                    if (!string.IsNullOrWhiteSpace(ColorMode) && ColorMode != "0") sb.Append("M:" + ColorMode + " ");
                    return sb.ToString();
                }
            }

        }

        public Photo(Dictionary<object,object> photo)
        {
            _photo = photo;
        }


        public int Height => GetValues.GetIntValue(_photo, ":height");
        public int Width => GetValues.GetIntValue(_photo, ":width");
        public string Filename => GetValues.GetValueString(_photo, ":filename");
     
        private List<object> PrintItems => GetValues.SubValuesList(_photo, ":prints");
        /// <summary>
        /// Each read builds a new Transformation over the ":transformation" sub-map.
        /// </summary>
        public Transformation transformation => new Transformation(GetValues.SubValues(_photo, ":transformation"));

        public List<Print> Prints
        {
            get
            {
                var retn = new List<Print>();
                // A null ":prints" list gives an empty Prints list; PrintItems reads the map again
                // each time it is used here.
                if (PrintItems == null) return retn;
                // Each entry is cast to a dictionary by the foreach, so an entry of any other type
                // throws InvalidCastException.
                foreach (Dictionary<object, object> item in PrintItems)
                {
                    var add2 = new Print(item, this);
                    retn.Add(add2);

                }

                return retn;
            }
        }
    }
}
