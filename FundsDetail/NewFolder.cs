/*
 * A name-entry dialog: a text box prefilled with a default name, plus two buttons whose
 * DialogResult values are OK and Cancel, and Enter and Escape trigger them through AcceptButton
 * and CancelButton. Callers preset or read the typed name through FoldName.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace FundsDetail
{
    public class NewFolder : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tbxFolderName;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnCancel;

        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Reads and writes the text box directly, so it works only after the constructor's
        /// InitializeComponent call; the value returned is untrimmed and may be empty.
        /// </summary>
        public string FoldName
        {
            get
            {
                return this.tbxFolderName.Text;
            }
            set
            {
                this.tbxFolderName.Text=value;
            }
        }
        public NewFolder()
        {
            //
            // Windows 窗体设计器支持所必需的
            //
            InitializeComponent();
        }

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Contained components are released only on explicit disposal, not during
            // finalization.
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows 窗体设计器生成的代码
        /// <summary>
        /// 设计器支持所需的方法 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            label1 = new Label();
            tbxFolderName = new TextBox();
            btnSave = new Button();
            btnCancel = new Button();
            SuspendLayout();
            label1.Font = new Font("宋体", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 134);
            label1.Location = new Point(8, 16);
            label1.Name = "label1";
            label1.Size = new Size(40, 23);
            label1.TabIndex = 0;
            label1.Text = "名称";
            label1.TextAlign = ContentAlignment.MiddleRight;
            tbxFolderName.Location = new Point(72, 16);
            tbxFolderName.Name = "tbxFolderName";
            tbxFolderName.Size = new Size(240, 21);
            tbxFolderName.TabIndex = 1;
            tbxFolderName.Text = "新分组";
            btnSave.DialogResult = DialogResult.OK;
            btnSave.Location = new Point(136, 48);
            btnSave.Name = "btnSave";
            btnSave.TabIndex = 2;
            btnSave.Text = "确定";
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(232, 48);
            btnCancel.Name = "btnCancel";
            btnCancel.TabIndex = 2;
            btnCancel.Text = "取消";
            AcceptButton = btnSave;
            AutoScaleBaseSize = new Size(6, 14);
            CancelButton = btnCancel;
            ClientSize = new Size(336, 86);
            Controls.Add(btnSave);
            Controls.Add(tbxFolderName);
            Controls.Add(label1);
            Controls.Add(btnCancel);
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            Name = "NewFolder";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "新建分组";
            ResumeLayout(false);
        }
        #endregion

    }
}
