/*
 * A NumericUpDown that shows its value rounded and padded to two digits, such as 05, and validates
 * text only after a user edit.
 */
using System;
using System.Windows.Forms;

namespace BellaRia
{
  public class NumericUpDownTwoDigits : NumericUpDown
  {
    protected override void ValidateEditText()
    {
      if (UserEdit)
        base.ValidateEditText();
    }

    protected override void UpdateEditText()
    {
      Text = Convert.ToInt32(Value).ToString("00");
    }
  }
}
