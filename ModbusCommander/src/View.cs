using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;

namespace ModbusCommander
{
    /// <summary>
    /// The saved definition of one view on a form: its label, description, extra fields, encoder
    /// and location. The location is kept at 96 DPI and scaled for the screen it is shown on.
    /// </summary>
    [DataContract]
    public abstract class View
    {
        [DataMember]
        public string Label { get; set; }

        /// <summary>
        /// Rich text (RTF), or null.
        /// </summary>
        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public Dictionary<string, string> AdditionalData { get; set; }

        [DataMember]
        public GenericViewEncoder Encoder { get; set; }

        [DataMember]
        private int x;

        [DataMember]
        private int y;

        protected View(Point location, GenericViewEncoder encoder, string label)
        {
            x = location.X;
            y = location.Y;
            Encoder = encoder;
            Label = label;
        }

        /// <summary>
        /// Stores a location given in screen pixels, scaled by the given factors.
        /// </summary>
        public void MoveTo(int x, int y, float scaleX, float scaleY)
        {
            this.x = (int)Math.Round(x / scaleX);
            this.y = (int)Math.Round(y / scaleY);
        }

        public Point GetScaledLocation(float scaleX, float scaleY)
        {
            return new Point((int)Math.Round(x * scaleX), (int)Math.Round(y * scaleY));
        }

        /// <summary>
        /// Decodes this view's value from the poll's data.
        /// </summary>
        public abstract object UpdateData(DataBlockCollection data);

        /// <summary>
        /// The exception of a block this view needs, or null.
        /// </summary>
        public abstract Exception GetException(DataBlockCollection data);

        /// <summary>
        /// The register blocks that must be read to show this view.
        /// </summary>
        public abstract RegisterBlockDefinition[] RequiredRegisters();
    }
}
