using System.Collections.Generic;

namespace TelnoRia
{
	// a node (or a place) that can contain 1 or more records of persons
	internal class Claster : System.IComparable<Claster>
	{
		internal int x, y;
		// total width of person records
		internal int width;

		// whether it is leveled already
		internal bool leveled;
		// whether it is sorted by heights and keep in vertical
		internal bool sorted;

		// Y placement of this claster
		internal int level;
		// horizontal placement of this claster in its level
		internal int pos;

		// a list of person records, placed in a vertical line
		internal List<Per> pers;

		// a list of claster-parents and one of claster-children
		internal List<Claster> upper, lower;

		internal Claster()
		{
			pers = new List<Per>(); // in a vertical line
		} // ctor

		// calculates fields width, upper, lower
		internal void calc (Dictionary<Per, Claster> perToCls)
		{
			width = 0;
			// all persons in this claster (column)
			foreach (Per per in pers)
			{
				// maybe spouse_of relations
				if (per.spF != null)
				{ // spouse in family column (where per is a child)
					foreach (Fam fam in per.spF)
						if (fam.childs != null)
					    {
					    	foreach (Per pc in fam.childs)
					    	{
								if (lower == null) lower = new List<Claster>();
					    		// perToCls must hold every linked child and spouse; the indexer
					    		// throws on a missing key.
					    		Claster wc = perToCls[pc];
					    		if (!lower.Contains(wc) && wc != null) lower.Add(wc);
					    	}
					    }
				}

				// maybe child_of relations
				if (per.chF != null)
				{ // child in htfamily in which per is a spouse
					foreach (Fam fam in per.chF)
					{
						if (fam.husb != null)
						{
							if (upper == null) upper = new List<Claster>();
							Claster wc = perToCls[fam.husb];

							if (!upper.Contains (wc) && wc != null) upper.Add(wc);
						}

						if (fam.wife != null)
						{
							if (upper == null) upper = new List<Claster>();
							Claster wc = perToCls[fam.wife];
							if (!upper.Contains (wc) && wc != null) upper.Add(wc);
						}
					}
				}

				// Persons are laid side by side with a gap of 20: widths 100 and 60 give x 0 and
				// 120 and a width of 180.
				per.x = width;
				width += per.width + 20;
			} // for
			// With no persons the width ends at -20.
			width -= 20; // removes an extra size

			// now width of this claster is completely set
			// and relative positions of all of its persons
		} // calc


		// places all person records relatively to a new position
		internal void setXY (int xn, int yn)
		{
			// Persons move by the same delta, so their offsets inside the claster are kept.
			int dx = xn - x, dy = yn - y;
			x = xn;
			y = yn;

			// person's horizontal position relately to claster
			// Vertical positions were previously set by height
			foreach (Per per in pers)
			{
				per.x += dx;
				per.y += dy;
			}
		} // setXY



		internal void setX(int value) {
			// Shifts only horizontally; person y values are untouched.
			int dx = value - x;
			x = value;
			foreach (Per per in pers)
				per.x += dx;
		} // setX


		// comparison to sort by pos
		public int CompareTo (Claster c)
		{
			// Sorts ascending by pos.
			return pos - c.pos;
		} // CompareTo
	} // class Claster
} // namespace TelnoRia
