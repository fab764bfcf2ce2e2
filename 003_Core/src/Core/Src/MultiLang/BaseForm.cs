/*
 * Localizes a WinForms form from resource keys written into control Tag values. SetFace sets the
 * form caption and then calls SetControlsFormat, which walks every control depth-first. Each Tag
 * is parsed by ParseTag into a TagInfo, and its rsid is used as the key for RsrcUtil.GetString.
 */
using System;

using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Resources;

// using Core.Src.AutoCAD;
using Core.Src.Comm;
using Core.Src.Input;
using Core.Src.DotnetLiblas;
// using Core.Src.Check;
using Core.Src.Log;
using Core.Src.Support;
using Core.Src.Slice;
// using Core.Src.Auth;
// using Core.Src.Update;
// using Core.Src.Reg;
// using Core.Src.Cam;

namespace Core.Src.MultiLang
{
    internal class BaseForm
    {
        public BaseForm() { }

        public void SetFace(Form form, RsrcUtil rsrcUtil)
        {
            if (form.Tag != null)
            {
                TagInfo tagInfo = ParseTag(form.Tag);

                // Runs even when the tag has no rsid; GetString then catches the failed lookup of
                // a null key, and the caption becomes empty.
                form.Text = rsrcUtil.GetString(tagInfo.rsid);
            }
            //递归控件
            SetControlsFormat(form, rsrcUtil);
        }

        public void SetControlsFormat(Control parentCtrl, RsrcUtil rsrcUtil)
        {
            foreach (Control ctrl in parentCtrl.Controls)
            {
                if (ctrl.Tag != null)
                {
                    TagInfo tagInfo = ParseTag(ctrl.Tag);

                    if (tagInfo.rsid != null && tagInfo.rsid.Trim() != string.Empty)
                    {
                        // Types are compared by exact FullName, so subclasses of Label, Button or
                        // CheckBox keep their text, as do all other control types.
                        if (ctrl.GetType().FullName == typeof(Label).FullName
                            || ctrl.GetType().FullName == typeof(Button).FullName
                            || ctrl.GetType().FullName == typeof(CheckBox).FullName)
                        {
                            ctrl.Text = rsrcUtil.GetString(tagInfo.rsid);
                        }
                        else if (ctrl.GetType().FullName == typeof(ComboBox).FullName)
                        {
                            ComboBox comboBox = ctrl as ComboBox;
                            // The designer's item count decides how many keys are read: with rsid
                            // 'X' and three items, the list is rebuilt from keys 'X0', 'X1' and
                            // 'X2'; an empty list stays empty.
                            int count = comboBox.Items.Count;
                            comboBox.Items.Clear();
                            for (int i = 0; i < count; i++)
                            {
                                comboBox.Items.Add(rsrcUtil.GetString(string.Format("{0}{1}", tagInfo.rsid, i)));
                            }
                        }
                    }
                }

                // Children are visited whether or not the parent had a tag.
                if (ctrl.Controls.Count > 0)
                {
                    SetControlsFormat(ctrl, rsrcUtil);
                }
            }
        }

        public TagInfo ParseTag(object tag)
        {
            TagInfo tagInfo = new TagInfo();

            if (tag == null)
            {
                return tagInfo;
            }

            tagInfo = ParseTag(tag.ToString());

            return tagInfo;
        }

        /// <summary>
        /// 'rsid: A, state : on' sets rsid to 'A' and state to 'on'. Names must match a TagInfo
        /// property exactly, and unknown names are skipped. Text after a second colon is dropped,
        /// and a matching name with no colon throws IndexOutOfRangeException.
        /// </summary>
        public TagInfo ParseTag(string tag)
        {
            TagInfo tagInfo = new TagInfo();

            if (tag == null)
            {
                return tagInfo;
            }

            String[] temp = tag.Split(',');
            for (int i = 0; i < temp.Length; i++)
            {
                String[] ttemp = temp[i].Split(':');

                PropertyInfo pi = typeof(TagInfo).GetProperty(ttemp[0].Trim());
                if (pi != null)
                {
                    pi.SetValue(tagInfo, ttemp[1].Trim(), null);
                }
            }

            return tagInfo;
        }

    }
}
