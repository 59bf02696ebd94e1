/*
 * Checks that both fields are filled, hands them to CredentialHandler to store, and sets the
 * result to OK. An empty field shows a red message instead and leaves the dialog open. Cancel
 * stores nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Cydevik.IoTTicket.Tray.Application.Dialogs
{
  /// <summary>
  /// Form to ask the user name and password of the cloud service and save them.
  /// </summary>
  public class UserCredentialsDialog : Form
  {
    private TextBox txtUsername;
    private TextBox txtPassword;
    private Label lblUsername;
    private Label lblPassword;
    private Label lblError;
    private Button btnOk;
    private Button btnCancel;

    public UserCredentialsDialog()
    {
      this.InitializeComponent();
    }

    /// <summary>
    /// Save the credentials, or keep the dialog open when a field is empty, since
    /// <see cref="CredentialHandler.GetCredentials"/> treats an empty field as no credentials.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void BtnOk_Click( object sender, EventArgs e )
    {
      // The user name is checked first, so when both fields are empty only its message shows.
      if( string.IsNullOrEmpty( txtUsername.Text ) )
      {
        lblError.Text = "User name is empty.";
        return;
      }

      if( string.IsNullOrEmpty( txtPassword.Text ) )
      {
        lblError.Text = "Password is empty.";
        return;
      }

      CredentialHandler.SaveCredentials( new UnsecureCredentials( txtUsername.Text, txtPassword.Text ) );
      this.DialogResult = DialogResult.OK;
    }

    private void InitializeComponent()
    {
      this.lblUsername = new Label();
      this.txtUsername = new TextBox();
      this.lblPassword = new Label();
      this.txtPassword = new TextBox();
      this.lblError = new Label();
      this.btnOk = new Button();
      this.btnCancel = new Button();
      this.SuspendLayout();

      this.lblUsername.AutoSize = true;
      this.lblUsername.Location = new Point( 12, 15 );
      this.lblUsername.Name = "lblUsername";
      this.lblUsername.Text = "User name";

      this.txtUsername.Location = new Point( 90, 12 );
      this.txtUsername.Name = "txtUsername";
      this.txtUsername.Size = new Size( 200, 20 );
      this.txtUsername.TabIndex = 0;

      this.lblPassword.AutoSize = true;
      this.lblPassword.Location = new Point( 12, 41 );
      this.lblPassword.Name = "lblPassword";
      this.lblPassword.Text = "Password";

      this.txtPassword.Location = new Point( 90, 38 );
      this.txtPassword.Name = "txtPassword";
      this.txtPassword.Size = new Size( 200, 20 );
      this.txtPassword.TabIndex = 1;
      this.txtPassword.UseSystemPasswordChar = true;

      this.lblError.AutoSize = true;
      this.lblError.ForeColor = Color.Red;
      this.lblError.Location = new Point( 12, 68 );
      this.lblError.Name = "lblError";

      this.btnOk.Location = new Point( 134, 90 );
      this.btnOk.Name = "btnOk";
      this.btnOk.Size = new Size( 75, 23 );
      this.btnOk.TabIndex = 2;
      this.btnOk.Text = "OK";
      this.btnOk.Click += this.BtnOk_Click;

      this.btnCancel.DialogResult = DialogResult.Cancel;
      this.btnCancel.Location = new Point( 215, 90 );
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new Size( 75, 23 );
      this.btnCancel.TabIndex = 3;
      this.btnCancel.Text = "Cancel";

      this.AcceptButton = this.btnOk;
      this.CancelButton = this.btnCancel;
      this.ClientSize = new Size( 302, 125 );
      this.Controls.Add( this.lblUsername );
      this.Controls.Add( this.txtUsername );
      this.Controls.Add( this.lblPassword );
      this.Controls.Add( this.txtPassword );
      this.Controls.Add( this.lblError );
      this.Controls.Add( this.btnOk );
      this.Controls.Add( this.btnCancel );
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "UserCredentialsDialog";
      this.StartPosition = FormStartPosition.CenterScreen;
      this.Text = "IoT-Ticket.com Credentials";
      this.ResumeLayout( false );
      this.PerformLayout();
    }
  }
}
