/*
 * Passes a true or false result to event handlers, with an optional text tag.
 */
using System;

namespace GarroVik
{
    public class BooleanEventArgs:EventArgs
    {
        public bool Result { get; set; }
        public string Tag { get; set; }

        /// <summary>
        /// Tag is set to an empty string rather than left null.
        /// </summary>
        public BooleanEventArgs(bool value)
            :base()
        {
            Tag = "";
            this.Result = value;
        }
        public BooleanEventArgs(bool value, string tag)
            : base()
        {
            Tag = tag;
            this.Result = value;
        }
    }
}
