using System;

namespace GarroVik
{
    /// <summary>
    /// Class representing one diff operation.
    /// </summary>
    public class Diff
    {
        /// <summary>
        /// One of: INSERT, DELETE or EQUAL.
        /// </summary>
        public Operation operation;
        /// <summary>
        /// The text associated with this diff operation.
        /// </summary>
        public String text;

        /// <summary>
        /// Constructor.  Initializes the diff with the provided values.
        /// </summary>
        /// <param name="operation">-One of INSERT, DELETE or EQUAL.</param>
        /// <param name="text">-The text being applied.</param>
        public Diff(Operation operation, string text)
        {
            // e.g. Diff(Operation.INSERT, "text");
            this.operation = operation;
            this.text = text;
        }

        /// <summary>
        /// Display a human-readable version of this Diff.
        /// </summary>
        /// <returns>-text version.</returns>
        public override string ToString()
        {
            // Newlines are shown as ¶ so the output stays on one line.
            string prettyText = this.text.Replace('\n', '¶');
            return "Diff(" + this.operation + ",\"" + prettyText + "\")";
        }

        /// <summary>
        /// Is this Diff equivalent to another Diff?
        /// </summary>
        /// <param name="obj">-Another Diff to compare against.</param>
        /// <returns>-Is equivalent or not.</returns>
        public override bool Equals(object obj)
        {
            // Two diffs are equal when their operation and text match. Text is compared by value,
            // not by reference.
            if (obj == null)
                return false;

            Diff other = (obj as Diff);
            if(other == null)
                return false;

            // Return true if the fields match:
            return (other.operation == this.operation) && (other.text == this.text);

        }

        /// <summary>
        /// Typed overload that follows the same rule as Equals(object).
        /// </summary>
        public bool Equals(Diff obj)
        {
            // If parameter is null return false:
            if (obj == null)
                return false;

            // Return true if the fields match:
            return (obj.operation == this.operation) && (obj.text == this.text);

        }

        /// <summary>
        /// Generate an integer hashcode that represents the object
        /// </summary>
        /// <returns>The integer hashcode</returns>
        public override int GetHashCode()
        {
            // Uses the same fields as Equals, so equal diffs hash alike. text must not be null
            // here.
            int retvalue = text.GetHashCode() ^ this.operation.GetHashCode();
            return retvalue;
        }
    }
}
