using System;
using System.Collections.Generic;

namespace TelnoRia {
  // Personal comparator.
  class PersonCompare : IComparer<Person> {
    internal int whatComp;

    // Constructor.
    internal PersonCompare(int wc) { whatComp = wc; }

    // Comparison per the current sorting criterion.
    public int Compare(Person one, Person two) {
      // 0 sorts by surname then given name, 1 left to right by xC, 2 by id; any other value makes
      // all people equal.
      switch (whatComp) {
        // Family name.
        case 0:
          if (one.fam.Equals(two.fam))
            return U.COMP(one.name, two.name);
          else
            return U.COMP(one.fam, two.fam);
        // Central points.
        case 1:
          return one.xC - two.xC;
        // Identifier.
        case 2:
          return one.id.CompareTo(two.id);
      }
      return 0;
    }
  }
}
