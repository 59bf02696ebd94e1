namespace Cydevik.IoTTicket.Tray.Application
{
  /// <summary>
  /// A container class that holds unencrypted user credentials
  /// </summary>
  class UnsecureCredentials
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="UnsecureCredentials" /> class.
    /// </summary>
    /// <param name="username">The cloud service username</param>
    /// <param name="password">The cloud service password</param>
    public UnsecureCredentials(string username, string password)
    {
      // The password is kept as plain text here until SaveCredentials encrypts it. Nothing is
      // copied or cleared, so the string stays in memory as long as this object does.
      Username = username;
      Password = password;
    }

    /// <summary>
    /// Gets or sets the cloud service username
    /// </summary>
    public string Username { get; set; }

    /// <summary>
    /// Gets or sets the cloud service password
    /// </summary>
    public string Password { get; set; }
  }
}
