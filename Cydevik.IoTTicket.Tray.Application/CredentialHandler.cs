using System;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using Cydevik.IoTTicket.Tray.Application.Properties;

namespace Cydevik.IoTTicket.Tray.Application
{
  /// <summary>
  /// Encrypts and decrypts the cloud service password
  /// </summary>
  internal static class CredentialHandler
  {
    /// <summary>
    /// Gets the cloud service login credentials 
    /// </summary>
    /// <returns>Null if no credentials are stored; Otherwise SecureCredentials</returns>
    internal static SecureCredentials GetCredentials()
    {
      var username = Settings.Default.Username;
      var encryptedPassword = Settings.Default.Password;
      var entropy = Settings.Default.PasswordEntropy;

      // Only the name and the password are checked for being empty. An empty entropy value still
      // reaches decoding.
      if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(encryptedPassword))
        return null;

      // Settings holding text that is not valid Base64 makes FromBase64String throw
      // FormatException. Such text is returned to the caller, not treated as absent.
      var encryptedData = Convert.FromBase64String(encryptedPassword);
      var encryptionEntropy = Convert.FromBase64String(entropy);
      // Unprotect needs the same entropy bytes that Protect was given. If they differ, or another
      // Windows user runs this, it throws CryptographicException.
      var decryptedData = ProtectedData.Unprotect(encryptedData, encryptionEntropy, DataProtectionScope.CurrentUser);

      var password = new SecureString();
      // Characters are appended one at a time, so the password becomes a SecureString without
      // being built as one whole managed string here.
      Encoding.UTF8.GetString(decryptedData).ToList().ForEach(password.AppendChar);

      return new SecureCredentials { Username = username, Password = password };
    }

    /// <summary>
    /// Encrypts and stores the cloud service credentials
    /// </summary>
    /// <param name="credential">The cloud service credentials</param>
    internal static void SaveCredentials(UnsecureCredentials credential)
    {
      // Encryption runs before any setting is assigned. If it throws, the stored credentials stay
      // as they were.
      var encryptedPassword = EncryptCredentials(credential);

      Settings.Default.Username = credential.Username;
      Settings.Default.Password = encryptedPassword.Password;
      Settings.Default.PasswordEntropy = encryptedPassword.Entropy;
      // Save persists all three values together. GetCredentials needs the password and the entropy
      // from the same call.
      Settings.Default.Save();
    }

    /// <summary>
    /// Encrypts the cloud service password
    /// </summary>
    /// <param name="credential">The cloud service credentials</param>
    /// <returns>The Base64 encrypted cloud service password and its entropy</returns>
    private static EncryptedPassword EncryptCredentials(UnsecureCredentials credential)
    {
      var dataToEncrypt = Encoding.UTF8.GetBytes(credential.Password);
      var encryptionEntropy = GenerateEntropy();
      var encryptedData = ProtectedData.Protect(dataToEncrypt, encryptionEntropy, DataProtectionScope.CurrentUser);
      return new EncryptedPassword
      {
        Password = Convert.ToBase64String(encryptedData),
        Entropy = Convert.ToBase64String(encryptionEntropy)
      };
    }

    /// <summary>
    /// Generates random encryption entropy
    /// </summary>
    /// <returns>Returns a byte[] with the entropy</returns>
    private static byte[] GenerateEntropy()
    {
      const string baseString = "ENTROPY_BASE_PLACEHOLDER";
      var randomBytes = new byte[40];

      using (var provider = new RNGCryptoServiceProvider())
      {
        provider.GetBytes(randomBytes);
      }
      
      var seedBytes = Encoding.UTF8.GetBytes(baseString);
      // The entropy is the UTF-8 bytes of the fixed text followed by 40 random bytes. Only the
      // random part differs between saves.
      var entropyBytes = new byte[seedBytes.Length + randomBytes.Length];

      Buffer.BlockCopy(seedBytes, 0, entropyBytes, 0, seedBytes.Length);
      Buffer.BlockCopy(randomBytes, 0, entropyBytes, seedBytes.Length, randomBytes.Length);

      return entropyBytes;
    }

    /// <summary>
    /// A container class that holds an encrypted password and its encryption entropy
    /// </summary>
    private class EncryptedPassword
    {
      /// <summary>
      /// Gets or sets the encrypted password
      /// </summary>
      public string Password { get; set; }

      /// <summary>
      /// Gets or sets the encryption entropy
      /// </summary>
      public string Entropy { get; set; }
    }
  }
}
