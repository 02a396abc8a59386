/*
 * Keeps radio buttons mutually exclusive even when they sit in different containers: checking one
 * button unchecks every other button in the group.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TelnoRia {

  internal class RadioButtonGroup {
    List<RadioButton> butts;

    public RadioButtonGroup () {
      butts=new List<RadioButton>();
    }

    public void add(RadioButton rb) {
      // A button that is already checked when added wins over those added earlier.
      if (rb.Checked) 
        foreach (RadioButton b in butts) b.Checked = false;
      butts.Add(rb); 
      rb.CheckedChanged +=new EventHandler(rb_CheckedChanged);
    }

    private void rb_CheckedChanged(object sender, EventArgs e) {
      RadioButton r=(RadioButton)sender;
      if (r.Checked) {
        foreach (RadioButton b in butts) {
          if (!object.ReferenceEquals(r, b))
            b.Checked=false;
        }
      }
    }
  }
}
