/*
 * Describes one output channel by its code, description, optional size and check option. The
 * parameterless constructor leaves every property null, while the full one always gives width and
 * height values.
 */
using System;

namespace OMInterfaces
{
    public class ChData
    {
        public String Channel { get; set; }
        public String Description { get; set; }
        public Double? Width { get; set; }
        public Double? Height { get; set; }
        public CheckOption? Options { get; set; }

        public ChData()
        {
        }
        /// <summary>
        /// Width and height arrive as plain doubles, so after this constructor they are never null.
        /// </summary>
        public ChData(String ch, String desc, CheckOption? option, double width, double height)
        {
            Channel = ch;
            Description = desc;
            Options = option;
            Width = width;
            Height = height;
        }
    }
}
