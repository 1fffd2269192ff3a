/*
 * Shows yes/no questions and information, warning and error boxes through MessageBox, titled with
 * GlobalGalviren.ProductName unless a caption is passed. Overloads without an owner use
 * ParentForm, and the question and Show…Box overloads each funnel into one full method per kind,
 * where a null owner gives an unowned box. After such a box closes,
 * GlobalGalviren.OnParentFormFocus is called when the owner was ParentForm or null. Instances come
 * only from GetNew, and ParentForm and DefaultButton are read at each call, so they must be set
 * before a box is shown.
 */
using System.Windows.Forms;

namespace Galviren.Classes
{
    /// <summary>
    /// Gösterilen hata, uyarı ya da soru gibi mesajlar için sınıf
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class GalvirenMsg
    {
        /// <summary>
        /// Default owner for overloads without one; it also decides whether focus is restored after
        /// a box with an explicit owner.
        /// </summary>
        private Form parentForm;
        /// <summary>
        /// False unless set, which makes No the preselected answer of question boxes.
        /// </summary>
        private bool defaultButton;

        /// <summary>
        /// The caption argument is ignored; the title always comes from the Caption getter.
        /// </summary>
        private GalvirenMsg(string caption)
        {
            
        }

        public static GalvirenMsg GetNew()
        {
            return new GalvirenMsg(GlobalGalviren.ProductName);
        }

        public Form ParentForm
        {
            get { return parentForm; }
            set { parentForm = value; }
        }

        public string Caption
        {
            get { return GlobalGalviren.ProductName; }
            // Assignments are discarded, so Caption always reads GlobalGalviren.ProductName.
            set { } //Ignore
        }

        public bool DefaultButton
        {
            get { return defaultButton; }
            set { defaultButton = value; }
        }

        /// <summary>
        /// Uses both fields: ParentForm as owner and DefaultButton for the preselected answer.
        /// </summary>
        public bool ShowQuestionBox(string message)
        {
            return ShowQuestionBox(parentForm, message, Caption, MessageBoxIcon.Question, defaultButton);
        }

        /// <summary>
        /// This parameter hides the DefaultButton field for this call only.
        /// </summary>
        public bool ShowQuestionBox(string message, bool defaultButton)
        {
            return ShowQuestionBox(parentForm, message, Caption, MessageBoxIcon.Question, defaultButton);
        }

        public bool ShowQuestionBox(string message, string caption, bool defaultButton)
        {
            return ShowQuestionBox(parentForm, message, caption, MessageBoxIcon.Question, defaultButton);
        }

        public bool ShowQuestionBox(string message, MessageBoxIcon icon, bool defaultButton)
        {
            return ShowQuestionBox(parentForm, message, Caption, icon, defaultButton);
        }

        public bool ShowQuestionBox(IWin32Window owner, string message)
        {
            return ShowQuestionBox(owner, message, Caption, MessageBoxIcon.Question, defaultButton);
        }

        public bool ShowQuestionBox(IWin32Window owner, string message, bool defaultButton)
        {
            return ShowQuestionBox(owner, message, Caption, MessageBoxIcon.Question, defaultButton);
        }

        public bool ShowQuestionBox(IWin32Window owner, string message, string caption, bool defaultButton)
        {
            return ShowQuestionBox(owner, message, caption, MessageBoxIcon.Question, defaultButton);
        }

        public bool ShowQuestionBox(IWin32Window owner, string message, MessageBoxIcon icon, bool defaultButton)
        {
            return ShowQuestionBox(owner, message, Caption, icon, defaultButton);
        }

        /// <summary>
        /// A defaultButton of true preselects Yes (Button1), and false preselects No (Button2). The
        /// method returns true only when the result is Yes; any other result gives false.
        /// </summary>
        public bool ShowQuestionBox(IWin32Window owner, string message, string caption, MessageBoxIcon icon, bool defaultButton)
        {
            bool result = false;
            DialogResult dialogResult = DialogResult.None;
            if (!defaultButton)
            {
                // With No preselected, pressing Enter picks No, so a quick confirmation returns
                // false.
                if (owner == null) dialogResult = MessageBox.Show(message, caption, MessageBoxButtons.YesNo, icon, MessageBoxDefaultButton.Button2);
                else dialogResult = MessageBox.Show(owner, message, caption, MessageBoxButtons.YesNo, icon, MessageBoxDefaultButton.Button2);
            }
            else
            {
                if (owner == null) dialogResult = MessageBox.Show(message, caption, MessageBoxButtons.YesNo, icon, MessageBoxDefaultButton.Button1);
                else dialogResult = MessageBox.Show(owner, message, caption, MessageBoxButtons.YesNo, icon, MessageBoxDefaultButton.Button1);
            }

            if ((owner == parentForm) || owner == null) GlobalGalviren.OnParentFormFocus();
            if (dialogResult == DialogResult.Yes) result = true;
            return result;
        }

        public void ShowInfoBox(string message)
        {
            ShowInfoBox(parentForm, message, Caption);
        }

        public void ShowInfoBox(string message, string caption)
        {
            ShowInfoBox(parentForm, message, caption);
        }
        
        public void ShowInfoBox(IWin32Window owner, string message)
        {
            ShowInfoBox(owner, message, Caption);
        }

        public void ShowInfoBox(IWin32Window owner, string message, string caption)
        {
            if (owner == null) MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
            else MessageBox.Show(owner, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
            if ((owner == parentForm) || owner == null) GlobalGalviren.OnParentFormFocus();            
        }

        public void ShowWarningBox(string message)
        {
            ShowWarningBox(parentForm, message, Caption);
        }

        public void ShowWarningBox(string message, string caption)
        {
            ShowWarningBox(parentForm, message, caption);
        }

        public void ShowWarningBox(IWin32Window owner, string message)
        {
            ShowWarningBox(owner, message, Caption);
        }

        public void ShowWarningBox(IWin32Window owner, string message, string caption)
        {
            if (owner == null) MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            else MessageBox.Show(owner, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            if ((owner == parentForm) || owner == null) GlobalGalviren.OnParentFormFocus();            
        }

        public void ShowErrorBox(string message)
        {
            ShowErrorBox(parentForm, message, Caption);
        }

        public void ShowErrorBox(string message, string caption)
        {
            ShowErrorBox(parentForm, message, caption);
        }
        
        public void ShowErrorBox(IWin32Window owner, string message)
        {
            ShowErrorBox(owner, message, Caption);
        }

        public void ShowErrorBox(IWin32Window owner, string message, string caption)
        {
            if (owner == null) MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            else MessageBox.Show(owner, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            if ((owner == parentForm) || owner == null) GlobalGalviren.OnParentFormFocus();
        }

        /// <summary>
        /// Unlike the other boxes, it ignores ParentForm, shows unowned, always calls
        /// OnParentFormFocus and returns the raw DialogResult (Abort, Retry or Ignore) for the
        /// caller to handle.
        /// </summary>
        public DialogResult ShowAbortRetryIgnoreInformation(string message)
        {
            var result = MessageBox.Show(message, Caption, MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Information);
            GlobalGalviren.OnParentFormFocus();

            return result;
        }
    }
}
