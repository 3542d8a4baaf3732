using System;

namespace GarroVik
{

    /**
     * Class representing one diff tuple.
     */
    public class Diff
    {
        /** One of: INSERT, DELETE or EQUAL. */
        public Operation operation;
        /** The text associated with this diff operation. */
        public string text;

        /**
         * Constructor.  Initializes the diff with the provided values.
         * @param operation One of INSERT, DELETE or EQUAL.
         * @param text The text being applied.
         */
        public Diff(Operation operation, string text)
        {
            // Construct a diff with the specified operation and text.
            this.operation = operation;
            this.text = text;
        }

        /**
         * Display a human-readable version of this Diff.
         * @return text version.
         */
        public override string ToString()
        {
            // Shows newlines as ¶ so that the output stays on one line.
            string prettyText = this.text.Replace('\n', '¶');
            return "Diff(" + this.operation + ",\"" + prettyText + "\")";
        }

        /**
         * Is this Diff equivalent to another Diff?
         * @param d Another Diff to compare against.
         * @return true or false.
         */
        public override bool Equals(object obj)
        {
            // If parameter is null return false.
            if (obj == null)
            {
                return false;
            }

            // Objects of any other type are never equal to a Diff.
            Diff p = obj as Diff;
            if ((System.Object)p == null)
            {
                return false;
            }

            return (p.operation == this.operation) && (p.text == this.text);
        }

        public bool Equals(Diff obj)
        {
            // If parameter is null return false.
            if (obj == null)
            {
                return false;
            }

            return (obj.operation == this.operation) && (obj.text == this.text);
        }

        public override int GetHashCode()
        {
            // Uses the same two fields as Equals, so Diffs that compare equal hash alike; a null
            // text throws here.
            return text.GetHashCode() ^ operation.GetHashCode();
        }
    }
}
