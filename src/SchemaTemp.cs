/*
 * Pairs a nesting level with a RecTemplate and fills that template from tag and value pairs. Known
 * tags set its label, definition, help, numeric limits, type or reference, while repeated _VAL
 * tags append allowed values and CONT or CONC extend the help text. addSubtempl returns the
 * existing child template for a tag or appends a new user-flagged one, so a caller can descend one
 * level at a time.
 */
using System;

namespace TelnoRia
{
    class SchemaTemp
    {
        internal int lev;
        internal RecTemplate rt;

        internal SchemaTemp(int l, RecTemplate r)
        {
            lev = l;
            rt = r;
        }

        /// <summary>
        /// Unknown tags are ignored. Numeric tags go through Convert.ToInt32, so a non-numeric
        /// value throws FormatException and a null value gives 0.
        /// </summary>
        internal void addField(string tag, string val)
        {
            if (tag.Equals("LABL")) rt.def = val;
            else if (tag.Equals("DEFN")) rt.comment = val;
            else if (tag.Equals("_HLP")) rt.help = val;
            else if (tag.Equals("_LEN")) rt.len = Convert.ToInt32(val);
            else if (tag.Equals("_MIN")) rt.min = Convert.ToInt32(val);
            else if (tag.Equals("_MAX")) rt.max = Convert.ToInt32(val);
            else if (tag.Equals("_TYPE")) rt.type = Convert.ToInt32(val);
            else if (tag.Equals("_REF")) rt.rfr = val;
            else if (tag.Equals("_VAL"))
            {
                if (rt.val == null) rt.val = new string[] { val };
                else
                {
                    // The array grows by one for each value and keeps earlier values in order; for
                    // example, three _VAL tags give a three-element array.
                    int l = rt.val.Length;
                    string[] x = new string[l + 1];
                    Array.Copy(rt.val, 0, x, 0, l);
                    x[l] = val;
                    rt.val = x;
                }
            }
            else if (tag.Equals("CONT")) rt.help += "\n" + val;
            else if (tag.Equals("CONC")) rt.help += " " + val;
        }

        internal RecTemplate addSubtempl(string tag)
        {
            RecTemplate x = rt.get(tag);
            // A new template is made only when rt.get finds no child for this tag, so repeated
            // tags reuse one child.
            if (x == null)
            {
                x = new RecTemplate(tag);
                x.user = true;
                // These fields start at -1 and keep that value until addField assigns them.
                x.type = x.min = x.max = x.len = -1;
                if (rt.rts == null) rt.rts = new RecTemplate[] { x };
                else
                {
                    int l = rt.rts.Length;
                    RecTemplate[] rs = new RecTemplate[l + 1];
                    Array.Copy(rt.rts, 0, rs, 0, l);
                    rs[l] = x;
                    rt.rts = rs;
                }
            }
            return x;
        }
    }
}
