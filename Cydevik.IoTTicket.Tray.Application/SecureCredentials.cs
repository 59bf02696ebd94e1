using System.Security;

namespace Cydevik.IoTTicket.Tray.Application
{
  /// <summary>
  /// A container class that holds decrypted user credentials
  /// </summary>
  class SecureCredentials
  {
    /// <summary>
    /// Gets or sets the cloud service username
    /// </summary>
    public string Username { get; set; }

    /// <summary>
    /// Gets or sets the decrypted cloud service password
    /// </summary>
    public SecureString Password { get; set; }
  }
}
