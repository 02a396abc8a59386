/*
 * Orders families for sorted lists. Null entries sort last. Mode 2 compares ids; mode 0 uses the
 * husband, or the wife when there is none, and mode 1 the reverse. Any other mode treats all
 * families as equal.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace TelnoRia {

  using static U;

  /*
    To sort families.
  */
  internal class FamilyCompare: IComparer<Family> {
    internal Dictionary<String, Person> pers;
    internal int whatComp;

    internal FamilyCompare(Dictionary<String, Person> ps, int wc) {
      pers = ps;
      whatComp = wc;
    } //constructor

    public int Compare(Family first, Family second) {
      if(first != null && second == null) {
        return -1;
      }
      if(first == null && second != null) {
        return 1;
      }
      if(first == null && second == null) {
        return 0;
      }

      if(whatComp == 2) { //by id
        return first.id.CompareTo(second.id);
      }

      Record h, w, h2, w2;
      h = first.get("HUSB");
      w = first.get("WIFE");
      h2 = second.get("HUSB");
      w2 = second.get("WIFE");
      Record r, r2;
      switch(whatComp) {
        case 0: //husband first
          r = h != null? h: w;
          r2 = h2 != null? h2: w2;
        break;
        case 1: //wife first
          r = w != null? w: h;
          r2 = w2 != null? w2: h2;
        break;
        default:
          return 0;
      }
      // Families with no partner to compare go after those with one.
      if (r == null && r2 == null) return 0;
      if (r == null && r2 != null) return 1;
      if (r != null && r2 == null) return -1;

      // Partners are looked up by their reference in the persons map; the same family name falls
      // back to comparing initials of the given names.
      Person p1 = pers[r.rfr], p2 = pers[r2.rfr];
      if(p1.fam.Equals(p2.fam)) {
        return COMP(INITIALS(p1.name), INITIALS(p2.name));
      }
      return COMP(p1.fam, p2.fam);
    } //compare

  } //class FamilyCompare

} //namespace TelnoRia
