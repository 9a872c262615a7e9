/*
 * Presents an IPv4 address as four text boxes of up to three digits, separated by dot labels
 * inside one panel. KeyPress drops non-digit keys, and KeyDown moves focus between boxes on the
 * keypad dot, Backspace, Left and Right keys. TextChanged checks each box against the range for
 * its position, rolls bad input back from a table of last accepted texts, and moves on after three
 * digits. Each checked change raises the control's own TextChanged event naming the box, and
 * IPAddress joins or splits the boxes as dotted text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
namespace Ralleto
{
	/// <summary>
	/// 这是一个用户控件，用于显示IP地址，并提供输入验证的功能。
	/// </summary>
	public class CtrlMaskedIPBox : System.Windows.Forms.UserControl 
	{
		#region 私有成员定义
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
		private System.ComponentModel.IContainer components = null;
		#endregion
		
		/// <summary>
		/// 创建 System.Windows.Forms.UserControl 类的新实例。
		/// </summary>
		public CtrlMaskedIPBox() 
		{
			// 为窗体设计器提供支持
			InitializeComponent();
		}

		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose(bool disposing) 
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		#region 组件设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
			this.pnlIP = new System.Windows.Forms.Panel();
			this.lblIPDot3 = new System.Windows.Forms.Label();
			this.lblIPDot2 = new System.Windows.Forms.Label();
			this.txtIP3 = new System.Windows.Forms.TextBox();
			this.txtIP2 = new System.Windows.Forms.TextBox();
			this.lblIPDot1 = new System.Windows.Forms.Label();
			this.txtIP1 = new System.Windows.Forms.TextBox();
			this.txtIP4 = new System.Windows.Forms.TextBox();
			this.pnlIP.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlIP
			// 
			this.pnlIP.BackColor = System.Drawing.Color.White;
			this.pnlIP.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pnlIP.Controls.Add(this.lblIPDot3);
			this.pnlIP.Controls.Add(this.lblIPDot2);
			this.pnlIP.Controls.Add(this.txtIP3);
			this.pnlIP.Controls.Add(this.txtIP2);
			this.pnlIP.Controls.Add(this.lblIPDot1);
			this.pnlIP.Controls.Add(this.txtIP1);
			this.pnlIP.Controls.Add(this.txtIP4);
			this.pnlIP.Location = new System.Drawing.Point(0, 0);
			this.pnlIP.Name = "pnlIP";
			this.pnlIP.Size = new System.Drawing.Size(128, 24);
			this.pnlIP.TabIndex = 16;
			// 
			// lblIPDot3
			// 
			this.lblIPDot3.BackColor = System.Drawing.Color.White;
			this.lblIPDot3.Location = new System.Drawing.Point(91, 3);
			this.lblIPDot3.Name = "lblIPDot3";
			this.lblIPDot3.Size = new System.Drawing.Size(8, 11);
			this.lblIPDot3.TabIndex = 8;
			this.lblIPDot3.Text = ".";
			this.lblIPDot3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblIPDot2
			// 
			this.lblIPDot2.BackColor = System.Drawing.Color.White;
			this.lblIPDot2.Location = new System.Drawing.Point(59, 3);
			this.lblIPDot2.Name = "lblIPDot2";
			this.lblIPDot2.Size = new System.Drawing.Size(8, 11);
			this.lblIPDot2.TabIndex = 4;
			this.lblIPDot2.Text = ".";
			this.lblIPDot2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// txtIP3
			// 
			this.txtIP3.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtIP3.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(134)));
			this.txtIP3.Location = new System.Drawing.Point(67, 3);
			this.txtIP3.MaxLength = 3;
			this.txtIP3.Name = "txtIP3";
			this.txtIP3.Size = new System.Drawing.Size(24, 14);
			this.txtIP3.TabIndex = 3;
			this.txtIP3.Text = "";
			this.txtIP3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.txtIP3.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtIP_KeyDown);
			this.txtIP3.TextChanged += new System.EventHandler(this.txtIP_TextChanged);
			this.txtIP3.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txt_KeyPress);
			// 
			// txtIP2
			// 
			this.txtIP2.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtIP2.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(134)));
			this.txtIP2.Location = new System.Drawing.Point(35, 3);
			this.txtIP2.MaxLength = 3;
			this.txtIP2.Name = "txtIP2";
			this.txtIP2.Size = new System.Drawing.Size(24, 14);
			this.txtIP2.TabIndex = 2;
			this.txtIP2.Text = "";
			this.txtIP2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.txtIP2.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtIP_KeyDown);
			this.txtIP2.TextChanged += new System.EventHandler(this.txtIP_TextChanged);
			this.txtIP2.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txt_KeyPress);
			// 
			// lblIPDot1
			// 
			this.lblIPDot1.BackColor = System.Drawing.Color.White;
			this.lblIPDot1.Location = new System.Drawing.Point(27, 3);
			this.lblIPDot1.Name = "lblIPDot1";
			this.lblIPDot1.Size = new System.Drawing.Size(8, 11);
			this.lblIPDot1.TabIndex = 2;
			this.lblIPDot1.Text = ".";
			this.lblIPDot1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// txtIP1
			// 
			this.txtIP1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtIP1.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(134)));
			this.txtIP1.Location = new System.Drawing.Point(3, 3);
			this.txtIP1.MaxLength = 3;
			this.txtIP1.Name = "txtIP1";
			this.txtIP1.Size = new System.Drawing.Size(24, 14);
			this.txtIP1.TabIndex = 1;
			this.txtIP1.Text = "";
			this.txtIP1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.txtIP1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtIP_KeyDown);
			this.txtIP1.TextChanged += new System.EventHandler(this.txtIP_TextChanged);
			this.txtIP1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txt_KeyPress);
			// 
			// txtIP4
			// 
			this.txtIP4.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtIP4.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(134)));
			this.txtIP4.Location = new System.Drawing.Point(99, 3);
			this.txtIP4.MaxLength = 3;
			this.txtIP4.Name = "txtIP4";
			this.txtIP4.Size = new System.Drawing.Size(24, 14);
			this.txtIP4.TabIndex = 4;
			this.txtIP4.Text = "";
			this.txtIP4.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.txtIP4.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtIP_KeyDown);
			this.txtIP4.TextChanged += new System.EventHandler(this.txtIP_TextChanged);
			this.txtIP4.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txt_KeyPress);
			// 
			// CtrlMaskedIPBox
			// 
			this.Controls.Add(this.pnlIP);
			this.Name = "CtrlMaskedIPBox";
			this.Size = new System.Drawing.Size(128, 24);
			this.pnlIP.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region 公共属性

		/// <summary>
		/// 返回或设置 IP 地址的文本。
		/// </summary>
		/// <value>
		/// IP 地址的文本。
		/// </value>
		public string IPAddress
		{
			// Returns the empty string unless all four boxes hold text, so a partly typed address
			// reads as no address.
			get
			{
				if(this.txtIP1.Text != "" && this.txtIP2.Text != "" && this.txtIP3.Text != "" && this.txtIP4.Text != "")
				{
					return this.txtIP1.Text + "." + this.txtIP2.Text + "." + this.txtIP3.Text + "." +this.txtIP4.Text;
				}
				return "";
			}
			set
			{
				try
				{
					if (value != "")
					{
						// Fewer than four dot-separated parts throws before any box is written,
						// and the catch shows a message box. Each assignment runs the TextChanged
						// check, so a part out of range or not a number is replaced by that box's
						// last accepted text.
						this.txtIP4.Text = value.Split('.')[3];
						this.txtIP3.Text = value.Split('.')[2];
						this.txtIP2.Text = value.Split('.')[1];
						this.txtIP1.Text = value.Split('.')[0];
						// Writing a three-digit part moves focus on, so focus is put back on the
						// first box at the end.
						this.txtIP1.Select();
					}
					else if(value == "")
					{
						this.txtIP4.Text = "";
						this.txtIP3.Text = "";
						this.txtIP2.Text = "";
						this.txtIP1.Text = "";
					}
				}
				catch(Exception fault)
				{
					GenError("IP地址不正确，无法显示。\r\n" + fault.Message);
				}
			}
		}
		#endregion

		#region 私有方法

		private void txt_KeyPress(object sender, KeyPressEventArgs e)
		{
            // Every key outside '0'..'9' is swallowed, and backspace (character 8) is then let
            // through again so deleting still works.
            if (e.KeyChar < '0' || e.KeyChar > '9') {
				e.Handled = true;
			}
			if (e.KeyChar == '\x0008')
			{
				e.Handled = false;
			}
		}

		private void txtIP_KeyDown(object sender, KeyEventArgs e)
		{
			TextBox tb = (TextBox)sender;
			// Keys.Decimal is the numeric keypad dot. SelectNextControl goes forward in tab order
			// through nested controls without wrapping.
			if (e.KeyCode == Keys.Decimal && tb.Name != "txtIP4" && tb.TextLength != 0)
			{ 
				this.SelectNextControl(tb,true,false,true,false);
			} 
			else if((e.KeyCode == Keys.Back || e.KeyCode == Keys.Left) 
				&& tb.Name != "txtIP1" && tb.SelectionStart == 0)
			{ 
				// With the caret at the start of any box but the first, Backspace or Left steps
				// back to the previous box.
				this.SelectNextControl(tb,false,false,true,false);
			} 
			else if(e.KeyCode == Keys.Right && tb.Name != "txtIP4" 
				&& tb.SelectionStart == tb.TextLength)
			{ 
				this.SelectNextControl(tb,true,false,true,false);
			}
		}

		private void txtIP_TextChanged(object sender, EventArgs e)
		{
			TextBox tb = (TextBox)sender;
			try
			{
				// The first part is held to 1..223 and the others to 0..255.
				switch(tb.Name) 
				{ 
					case "txtIP1":
						this.IPMin = 1;
						this.IPMax = 223;
						break; 
					default:
						this.IPMin = 0;
						this.IPMax = 255;
						break;
				} 

				if (tb.Text != "")
				{
					// Example: typing 6 after 25 in the second box gives 256 > 255, so the box
					// goes back to 25.
					if (int.Parse(tb.Text) > IPMax || int.Parse(tb.Text) < IPMin)
					{
						//回退
                        int n = tb.SelectionStart;
                        // Out-of-range input is replaced with this box's last accepted text, or
                        // emptied when the box has accepted nothing, and the caret moves back one
                        // place.
                        tb.Text = (string)lastKnownGoodIP[tb];
                        // The assignment above re-enters this handler with the restored text,
                        // which passes. The caret then returns to where it was before the rejected
                        // key.
                        tb.SelectionStart = n - 1;
					}
					//保存上次正确IP
					else
					{
						lastKnownGoodIP[tb] = tb.Text;
					}
				} 

				if (tb.TextLength == 3)
				{ 
					this.SelectNextControl(tb,true,false,true,false);
				} 
				
				// A rollback reaches this line in both the nested and the outer call, so it raises
				// the event twice.
				TriggerTextChangedEvent(tb);
			}
			catch(Exception)
			{
				// A parse failure, such as a value too large for int, restores the last accepted
				// text of the box.
				tb.Text = (string)lastKnownGoodIP[tb];
			}
		}

		/// <summary>
		/// Shows a modal message with this control's Text as caption and an error icon.
		/// </summary>
		private void GenError(string errorMessage)
		{
			System.Windows.Forms.MessageBox.Show(this,errorMessage, this.Text, 
				System.Windows.Forms.MessageBoxButtons.OK, 
				System.Windows.Forms.MessageBoxIcon.Hand);
		}
		#endregion

		#region 自定义事件声明
		public delegate void TextChangedEventHandler(object sender, TextChangedArgs e);

        /// <summary>
        /// Carries the box whose text changed, so handlers can tell which part was edited.
        /// </summary>
        public class TextChangedArgs : EventArgs
        {
            private TextBox textbox;

            public TextBox TextBox
            {
                get { return textbox; }
            }
            public TextChangedArgs(TextBox tb)
            {
                textbox = tb;
            }
        }

		/// <summary>
		/// 当文本改变时，触发该事件。
		/// </summary>
		public event TextChangedEventHandler TextChanged;
		private int IPMin;
		private int IPMax;

		#endregion

		private System.Windows.Forms.Panel pnlIP;
		private System.Windows.Forms.Label lblIPDot3;
		private System.Windows.Forms.Label lblIPDot2;
		private System.Windows.Forms.TextBox txtIP3;
		private System.Windows.Forms.TextBox txtIP2;
		private System.Windows.Forms.Label lblIPDot1;
		public System.Windows.Forms.TextBox txtIP1;
		private System.Windows.Forms.TextBox txtIP4;

		/// <summary>
		/// Maps each TextBox to its last in-range text. A box with no entry reads as null, which
		/// empties it on rollback.
		/// </summary>
		private System.Collections.Hashtable lastKnownGoodIP = new System.Collections.Hashtable();

		/// <summary>
		/// 显示触发自定义事件。
		/// </summary>
		/// <param name="tb"></param>
		private void TriggerTextChangedEvent(TextBox tb)
		{	
			// With no subscribers the delegate is null and nothing is raised.
			if( TextChanged != null )
			{
				TextChanged( this, new TextChangedArgs(tb) );
			}
		}
	}
}
