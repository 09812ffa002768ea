using Cyrarix.Common;
using Cyrarix.Common.ExceptionHandling;
using Cyrarix.Common.Helpers;
using Cyrarix.Common.Logging;
using Cyrarix.Common.Models;
using Cyrarix.Common.Resource;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Management;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using System.Runtime.Serialization;
using System.Resources;
using System.Threading;

namespace Cyrarix.Common
{
  public class Core
  {
    // ---------------------------------------------------------------------------
    // Private Fields
    // ---------------------------------------------------------------------------

    #region Private Fields

    /// <summary>
    /// Name of the common assembly.
    /// </summary>
    private const string ccsCommonName = "CCSCommon";

    /// <summary>
    /// Name of the web core assembly.
    /// </summary>
    private const string ccsWebCoreName = "CCSWebCore";

    /// <summary>
    /// Logger.
    /// </summary>
    private static readonly ILog logger;

    /// <summary>
    /// Resource dictionary.
    /// </summary>
    private static Dictionary<string, string> resourceDictionary;

    #endregion Private Fields

    // ---------------------------------------------------------------------------
    // Constructors
    // ---------------------------------------------------------------------------

    #region Constructors

    /// <summary>
    /// Static constructor.
    /// </summary>
    static Core()
    {
      // The logger is created once, before any static member runs, so every method can log without
      // a null check.
      Core.logger = LogProvider.GetCurrentClassLogger();
    }

    #endregion Constructors

    // ---------------------------------------------------------------------------
    // Public Methods
    // ---------------------------------------------------------------------------

    #region Public Methods

    /// <summary>
    /// Changes an Uri to an secure https Uri.
    /// </summary>
    /// <param name="uri">Uri value.</param>
    /// <returns>HTTPS Uri value.</returns>
    public static string ChangeUriToHttpsUri(string uri)
    {
      Core.logger.Trace("ChangeUriToHttpsUri...");

      Core.logger.Info(string.Format("Uri before: '{0}'.", uri));

      if (!string.IsNullOrEmpty(uri) && !uri.ToLower().StartsWith("https://", StringComparison.Ordinal))
      {
        int index = uri.IndexOf("://", StringComparison.Ordinal);
        if (index > 0)
        {
          uri = uri.Substring(index + 3);
        }

        uri = "https://" + uri;
      }

      Core.logger.Info(string.Format("Uri afterwards: '{0}'.", uri));

      return uri;
    }

    /// <summary>
    /// Clone string list.
    /// </summary>
    /// <param name="list">String list.</param>
    /// <returns>Cloned string list.</returns>
    public static List<string> CloneList(List<string> list)
    {
      List<string> clonedList = new List<string>();

      // Check if list is null or empty.
      if (list == null || list.Count == 0)
      {
        return clonedList;
      }

      foreach (string value in list)
      {
        // Null entries are dropped, so the clone can be shorter than the source.
        if (value == null)
        {
          continue;
        }

        string clonedValue = value.Clone() as string;

        clonedList.Add(clonedValue);
      }

      return clonedList;
    }

    /// <summary>
    /// Converts a single line Base64 value to a multi line Base64 value.
    /// </summary>
    /// <param name="base64SingleLine">Single line Base64 value.</param>
    /// <returns>Multi line Base64 value.</returns>
    public static string ConvertSingleLineBase64ToMultiLineBase64(string base64SingleLine)
    {
      Core.logger.Trace("ConvertSingleLineBase64ToMultiLineBase64...");

      try
      {
        // Check if value is null or empty.
        if (string.IsNullOrEmpty(base64SingleLine))
        {
          Core.logger.Info("Base64 single line value is null or empty.");

          // Null or empty input gives an empty string rather than an exception.
          return string.Empty;
        }

        // Check if value is already multi line.
        if (base64SingleLine.IndexOf("\n", StringComparison.Ordinal) >= 0)
        {
          Core.logger.Info("Base64 single line value is already multi line.");

          // Hendle as "Multi line" base64 value.
          return base64SingleLine;
        }

        Core.logger.Info(string.Format("String length: {0}", base64SingleLine.Length));

        // The output is split into lines of up to 64 characters, each ending with CRLF.
        StringBuilder builder = new StringBuilder(base64SingleLine.Length);

        int index = 0;
        for (; index < base64SingleLine.Length - 65; index = index + 64)
        {
          builder.Append(base64SingleLine.Substring(index, 64));
          builder.Append("\r\n");
        }

        if (index < base64SingleLine.Length - 1)
        {
          builder.Append(base64SingleLine.Substring(index, base64SingleLine.Length - index));
          builder.Append("\r\n");
        }

        string result = builder.ToString();

        Core.logger.Info(string.Format("Result string length: {0}", result.Length));

        return result;
      }
      finally
      {
        Core.logger.Trace("ConvertSingleLineBase64ToMultiLineBase64...done.");
      }
    }

    /// <summary>
    /// Corrects version.
    /// </summary>
    /// <param name="versionString">Version string.</param>
    /// <returns>Corrected version string.</returns>
    public static string CorrectVersion(string versionString)
    {
      Core.logger.Trace("CorrectVersion...");

      // Check if version string is null or empty.
      if (string.IsNullOrEmpty(versionString))
      {
        Core.logger.Info("Version string is null or empty.");

        return string.Empty;
      }

      Core.logger.Info(string.Format("Version string: '{0}'", versionString));

      // Remove chars which are not digits or dots.
      StringBuilder builder = new StringBuilder(versionString.Length);

      // Only numeric characters and dots are kept, and a dot is dropped while nothing has been
      // kept yet. For example, "v1.2b" becomes "1.2" and ".5" becomes "5".
      foreach (char chr in versionString)
      {
        if (char.IsNumber(chr))
        {
          builder.Append(chr);
        }
        else if (chr == '.' && builder.Length > 0)
        {
          // We do not want leading dots.
          builder.Append(chr);
        }
      }

      versionString = builder.ToString();

      if (string.IsNullOrEmpty(versionString))
      {
        // Input with no digits at all, such as "abc", becomes "0.0".
        versionString = "0.0";
      }

      // A trailing dot gets a zero: "3." becomes "3.0".
      if (versionString.EndsWith(".", StringComparison.Ordinal))
      {
        versionString = string.Format("{0}0", versionString);
      }

      // A bare number gets a minor part: "7" becomes "7.0". This gives System.Version the two
      // parts it needs.
      if (!versionString.Contains("."))
      {
        versionString = string.Format("{0}.0", versionString);
      }

      Core.logger.Info(string.Format("Corrected version string: '{0}'", versionString));

      return versionString;
    }

    /// <summary>
    /// Deletes temp folder.
    /// </summary>
    /// <param name="tempFolder">Temp folder.</param>
    /// <returns>Temp folder.</returns>
    public static string DeleteTempFolder(string tempFolder)
    {
      Core.logger.Trace("DeleteTempFolder...");

      try
      {
        // Check if temp folder is null or empty.
        if (string.IsNullOrEmpty(tempFolder))
        {
          // An empty path is rejected here too, so the Delete below never runs on an empty path.
          throw new ArgumentNullException("tempFolder");
        }

        Core.logger.Info(string.Format("Temp folder: '{0}'", tempFolder));

        if (Directory.Exists(tempFolder))
        {
          Core.logger.Info("Delete temp folder.");

          // The delete is recursive and removes all files and subfolders. A missing folder is only
          // logged.
          Directory.Delete(tempFolder, true);

          Core.logger.Info("Removed temp folder.");
        }
        else
        {
          Core.logger.Info("Temp folder does not exist.");
        }

        return tempFolder;
      }
      finally
      {
        Core.logger.Trace("DeleteTempFolder...done.");
      }
    }

    /// <summary>
    /// Enables bit if needed.
    /// </summary>
    /// <param name="bitArray">Bit array.</param>
    /// <param name="bitIndex">Bit index.</param>
    /// <param name="changed">Set to true if the bit was enabled.</param>
    public static void EnableBitIfNeeded(BitArray bitArray, int bitIndex, ref bool changed)
    {
      Core.logger.Trace("EnableBitIfNeeded...");

      if (bitArray == null)
      {
        throw new ArgumentNullException("bitArray");
      }

      if (!bitArray.Get(bitIndex))
      {
        // The flag is only ever set to true and never reset here. Callers can pass the same flag
        // through several calls to learn whether any of them changed a bit.
        bitArray.Set(bitIndex, true);

        changed = true;
      }
    }

    /// <summary>
    /// Extracts string between startString and endString from dataString.
    /// Start position is included, end position is not included.
    /// </summary>
    /// <param name="startString">Start string.</param>
    /// <param name="endString">End string.</param>
    /// <param name="dataString">Data string.</param>
    /// <returns>Extracted sub string.</returns>
    public static string ExtractString(string startString, string endString, string dataString)
    {
      Core.logger.Trace("ExtractString...");

      // Check if dataString is null or empty.
      if (string.IsNullOrEmpty(dataString))
      {
        throw new ArgumentNullException("dataString");
      }

      Core.logger.Info(string.Format("Data string: '{0}'", dataString));
      Core.logger.Info(string.Format("Start string: '{0}'", startString));
      Core.logger.Info(string.Format("End string: '{0}'", endString));

      // Check if start string is null or empty.
      int startPosition = 0;
      if (!string.IsNullOrEmpty(startString))
      {
        // Search for start string.
        startPosition = dataString.IndexOf(startString, StringComparison.OrdinalIgnoreCase);
        if (startPosition < 0)
        {
          throw new Exception(string.Format("Substring '{0}' not found in data string '{1}'.", startString, dataString));
        }

        // Add length of start string.
        startPosition = startPosition + startString.Length;
      }

      Core.logger.Info(string.Format("Start position: {0}", startPosition));

      // Check if end string is null or empty.
      int endPosition = dataString.Length;
      if (!string.IsNullOrEmpty(endString))
      {
        // Search for end string.
        endPosition = dataString.IndexOf(endString, startPosition, StringComparison.OrdinalIgnoreCase);
        if (endPosition < 0)
        {
          throw new Exception(string.Format("Substring '{0}' not found in data string '{1}'.", endString, dataString));
        }
      }

      Core.logger.Info(string.Format("End position: {0}", endPosition));

      // Calculate sub string length.
      int length = endPosition - startPosition;

      Core.logger.Info(string.Format("Sub string length: {0}", length));

      // Extract sub string.
      string result = dataString.Substring(startPosition, length);

      Core.logger.Info(string.Format("Sub string: '{0}'", result));

      return result;
    }

    /// <summary>
    /// Fills result model.
    /// </summary>
    /// <param name="resultModel">Result model.</param>
    /// <param name="exception">Exception.</param>
    public static void FillResultModelByException(ResultModel resultModel, Exception exception)
    {
      Core.FillResultModelByExceptionEx(resultModel, exception, true);
    }

    /// <summary>
    /// Fills result model.
    /// </summary>
    /// <param name="resultModel">Result model.</param>
    /// <param name="exception">Exception.</param>
    /// <param name="hideNoneCcsExceptions">Hide none CCS exceptions.</param>
    public static void FillResultModelByExceptionEx(ResultModel resultModel, Exception exception, bool hideNoneCcsExceptions)
    {
      Core.logger.Trace("FillResultModelByExceptionEx...");

      // Check if passed result model is null.
      if (resultModel == null)
      {
        throw new ArgumentNullException("resultModel");
      }

      // Check if passed exception is null.
      if (exception == null)
      {
        throw new ArgumentNullException("exception");
      }

      // Check if it is a CCS exception.
      if (exception is CCSBaseException)
      {
        // CCS exceptions carry their own category, message and code, and these are copied
        // unchanged.
        CCSBaseException ccsBaseException = (CCSBaseException)exception;

        resultModel.ErrorCategory = ccsBaseException.ErrorCategoryString;
        resultModel.ErrorMessage = ccsBaseException.ErrorMessageString;
        resultModel.ErrorCode = ccsBaseException.ErrorCodeString;
      }
      else
      {
        // Hide exceptions?
        if (hideNoneCcsExceptions)
        {
          try
          {
            // The category comes from the "ERROR_Unknown" resource. The message is still the real
            // exception text, including its inner exceptions.
            resultModel.ErrorCategory = ErrorLocalization.ResourceManager.GetString("ERROR_Unknown");

            resultModel.ErrorMessage = Core.GetExceptionMessage(exception, true);
          }
          catch (Exception resourceException)
          {
            // If the resource lookup fails, the model reports the resource failure instead of the
            // original exception.
            Core.logger.ErrorException(string.Empty, resourceException);

            resultModel.ErrorCategory = "External error";
            resultModel.ErrorMessage = Core.GetExceptionMessage(resourceException, true);
          }
        }
        else
        {
          resultModel.ErrorCategory = "Exception";
          resultModel.ErrorMessage = Core.GetExceptionMessage(exception, true);
        }

        // Every non-CCS exception gets this same code, whichever category branch was taken.
        resultModel.ErrorCode = "00000000";
      }
    }

    /// <summary>
    /// Gets Base64 string from hex string.
    /// </summary>
    /// <param name="hexString">Hex string.</param>
    /// <returns>Base64 string.</returns>
    public static string GetBase64StringFromHexString(string hexString)
    {
      Core.logger.Trace("GetBase64StringFromHexString...");

      // An empty hex string is rejected here, before any conversion.
      if (string.IsNullOrEmpty(hexString))
      {
        throw new ArgumentNullException("hexString");
      }

      // Convert hexString to byte array.
      byte[] data = Core.GetBytesFromHexString(hexString);

      // Convert byte array to Base64 string.
      string base64String = Convert.ToBase64String(data);

      return base64String;
    }

    /// <summary>
    /// Gets bits from integer value.
    /// </summary>
    /// <param name="value">Value.</param>
    /// <returns>Bit array.</returns>
    public static BitArray GetBits(int value)
    {
      Core.logger.Trace("GetBits...");

      return new BitArray(new int[] { value.GetHashCode() });
    }

    /// <summary>
    /// Gets bytes from hex string.
    /// </summary>
    /// <param name="hexString">Hex string.</param>
    /// <returns>Bytes.</returns>
    public static byte[] GetBytesFromHexString(string hexString)
    {
      Core.logger.Trace("GetBytesFromHexString...");

      if (string.IsNullOrEmpty(hexString))
      {
        throw new ArgumentNullException("hexString");
      }

      Core.logger.Info(string.Format("Passed hex string: {0}", hexString));

      // Each byte takes two hex characters. For example, "0AFF" gives the two bytes 0x0A and 0xFF.
      // With an odd length, Substring throws on the final single character.
      int num = hexString.Length;

      byte[] data = new byte[num / 2];

      for (int index = 0; index < num; index += 2)
      {
        // Convert.ToByte with base 16 accepts either letter case and throws on non-hex characters.
        data[index / 2] = Convert.ToByte(hexString.Substring(index, 2), 16);
      }

      return data;
    }

    /// <summary>
    /// Gets checksum.
    /// </summary>
    /// <param name="filePath">File path.</param>
    /// <param name="algorithm">Hash algorithm.</param>
    /// <returns>Checksum.</returns>
    public static string GetChecksum(string filePath, HashAlgorithm algorithm)
    {
      Core.logger.Trace("GetChecksum...");

      try
      {
        if (string.IsNullOrEmpty(filePath))
        {
          throw new ArgumentNullException("filePath");
        }

        if (algorithm == null)
        {
          throw new ArgumentNullException("algorithm");
        }

        if (!File.Exists(filePath))
        {
          throw new FileNotFoundException(string.Format("File '{0}' not found.", filePath));
        }

        Core.logger.Info(string.Format("Open file '{0}' for reading.", filePath));

        // The file is opened only for the hash and closed again, even when hashing throws.
        using (FileStream stream = File.OpenRead(filePath))
        {
          Core.logger.Info(string.Format("Compute hash with algorithm '{0}'.", algorithm));

          byte[] data = algorithm.ComputeHash(stream);

          if (data == null || data.Length == 0)
          {
            throw new Exception(string.Format("Hash bytes of file '{0}' are null or empty.", filePath));
          }

          Core.logger.Info(string.Format("Convert {0} hash byte(s) to string.", data.Length));

          // BitConverter writes uppercase pairs joined by dashes, for example "0A-FF". Removing
          // the dashes gives "0AFF".
          string hash = BitConverter.ToString(data);

          // Remove dashes.
          hash = hash.Replace("-", string.Empty);

          Core.logger.Info(string.Format("Hash: '{0}'", hash));

          return hash;
        }
      }
      finally
      {
        Core.logger.Trace("GetChecksum...done.");
      }
    }

    /// <summary>
    /// Gets checksum using SHA512 algorithm.
    /// </summary>
    /// <param name="filePath">File path.</param>
    /// <returns>Checksum.</returns>
    public static string GetChecksumSha512(string filePath)
    {
      Core.logger.Trace("GetChecksumSHA512...");

      try
      {
        // The algorithm instance is disposed after this single checksum.
        using (SHA512Managed algorithm = new SHA512Managed())
        {
          return Core.GetChecksum(filePath, algorithm);
        }
      }
      finally
      {
        Core.logger.Trace("GetChecksumSHA512...done.");
      }
    }

    /// <summary>
    /// Gets DateTime from JSON DateTime string.
    /// </summary>
    /// <param name="jsonDateTimeString">JSON DateTime string.</param>
    /// <returns>DateTime.</returns>
    public static DateTime GetDateTimeFromJsonDateTimeString(string jsonDateTimeString)
    {
      Core.logger.Trace("GetDateTimeFromJsonDateTimeString...");

      if (string.IsNullOrEmpty(jsonDateTimeString))
      {
        throw new ArgumentNullException("jsonDateTimeString");
      }

      Core.logger.Info(string.Format("Json date time string: '{0}'", jsonDateTimeString));

      // Check for ccs json date time string.
      DateTime dateTime;
      // Only this exact invariant-culture layout is accepted. DateTimeStyles.None leaves the Kind
      // as Unspecified, so no time zone is applied.
      if (!DateTime.TryParseExact(jsonDateTimeString, "yyyy'-'MM'-'dd HH':'mm':'ss'.'FFF", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
      {
        throw new Exception(string.Format("JSON date time value '{0}' is invalid.", jsonDateTimeString));
      }

      Core.logger.Info(string.Format("Parsed date time to '{0}'.", dateTime));

      return dateTime;
    }

    /// <summary>
    /// Gets exception message.
    /// </summary>
    /// <param name="exception">Exception.</param>
    /// <returns>Exception message.</returns>
    public static string GetExceptionMessage(Exception exception, bool useNewLinePerInnerException)
    {
      Core.logger.Trace("GetExceptionMessage...");

      if (exception == null)
      {
        throw new ArgumentNullException("exception");
      }

      string exceptionMessage = exception.Message;

      // An empty outer message returns empty, even when inner exceptions have text.
      if (string.IsNullOrEmpty(exceptionMessage))
      {
        return string.Empty;
      }

      // Append inner exception message(s).
      if (exception.InnerException != null)
      {
        // The recursion walks the whole InnerException chain. The innermost message is built first
        // and then prefixed by each outer one.
        string innerExceptionMessage = Core.GetExceptionMessage(exception.InnerException, useNewLinePerInnerException);

        // Inner text that already appears in the outer message is not repeated.
        if (exceptionMessage.Contains(innerExceptionMessage))
        {
          return exceptionMessage;
        }

        // Check if inner exception message is empty.
        if (string.IsNullOrEmpty(innerExceptionMessage))
        {
          return exceptionMessage;
        }

        if (useNewLinePerInnerException)
        {
          exceptionMessage = exceptionMessage + Environment.NewLine + innerExceptionMessage;
        }
        else
        {
          exceptionMessage = exceptionMessage + " " + innerExceptionMessage;
        }
      }

      return exceptionMessage;
    }

    /// <summary>
    /// Gets integer from bit array.
    /// </summary>
    /// <param name="bitArray">Bit array.</param>
    /// <returns>Integer.</returns>
    public static int GetInt(BitArray bitArray)
    {
      Core.logger.Trace("GetInt...");

      if (bitArray == null)
      {
        throw new ArgumentNullException("bitArray");
      }

      // CopyTo into one int needs the BitArray to hold at most 32 bits. Bit 0 becomes the lowest
      // bit of the result.
      int[] array = new int[1];
      bitArray.CopyTo(array, 0);

      return array[0];
    }

    /// <summary>
    /// Gets IP address.
    /// </summary>
    /// <param name="hostName">Optional host name. If not set the local host name will be used.</param>
    /// <returns>IP address.</returns>
    public static string GetIPAddress(string hostName = null)
    {
      Core.logger.Trace("GetIPAddress...");

      try
      {
        // Check for host name.
        if (string.IsNullOrEmpty(hostName))
        {
          Core.logger.Info("Get local host name.");

          // Without a host name, the local machine's name is resolved.
          hostName = Dns.GetHostName();
        }

        Core.logger.Info(string.Format("Get host addresses for host '{0}'.", hostName));

        // Get IP addresses.
        IPAddress[] ipAddresses = Dns.GetHostAddresses(hostName);

        Core.logger.Info(string.Format("Process {0} IP address(es).", ipAddresses.Length));

        // The first address left after the filters is returned, in the order DNS gave them. That
        // may be IPv4 or IPv6. IPv4 addresses pass every IPv6 filter.
        foreach (IPAddress ipAddress in ipAddresses)
        {
          Core.logger.Info(string.Format("Process IP address '{0}'.", ipAddress));

          // Loopback address?
          if (IPAddress.IsLoopback(ipAddress))
          {
            Core.logger.Info("Skip loopback IP address.");

            continue;
          }

          // IPv6 link local address ?
          if (ipAddress.IsIPv6LinkLocal)
          {
            Core.logger.Info("Skip IPv6 link local address.");

            continue;
          }

          // IPv6 multicast address ?
          if (ipAddress.IsIPv6Multicast)
          {
            Core.logger.Info("Skip IPv6 multicast global address.");

            continue;
          }

          // IPv6 site local address ?
          if (ipAddress.IsIPv6SiteLocal)
          {
            Core.logger.Info("Skip IPv6 site local address.");

            continue;
          }

          string result = ipAddress.ToString();

          Core.logger.Info(string.Format("Use IP address '{0}'.", result));

          // Return first IP address which is not loopback etc.
          return result;
        }

        // This is reached when DNS returns only loopback, link-local, multicast or site-local
        // addresses, or none at all.
        throw new Exception(string.Format("No IP address found for host '{0}'.", hostName));
      }
      finally
      {
        Core.logger.Trace("GetIPAddress...done.");
      }
    }

    /// <summary>
    /// Gets localized string.
    /// </summary>
    /// <param name="key">Key.</param>
    /// <returns>Localized string.</returns>
    public static string GetLocalizedString(string key)
    {
      // Check if key is null or empty.
      if (string.IsNullOrEmpty(key))
      {
        throw new ArgumentNullException("key");
      }

      // Check if key exist in resource dictionary.
      if (!Core.resourceDictionary.ContainsKey(key))
      {
        throw new Exception(string.Format("'{0}' was not found in resource dictionary", key));
      }

      // Return localized string.
      return Core.resourceDictionary[key];
    }

    /// <summary>
    /// Gets logger string for symbolic link.
    /// </summary>
    /// <param name="symbolicLinkContent">Symbolic link content.</param>
    /// <returns>String for logging.</returns>
    public static string GetLoggerStringForSymbolicLink(string symbolicLinkContent)
    {
      Core.logger.Trace("GetLoggerStringForSymbolicLink...");

      // Check if symbolic link is null or empty.
      if (string.IsNullOrEmpty(symbolicLinkContent))
      {
        return symbolicLinkContent;
      }

      // Split symbolic link content into parts.
      string[] symbolicLinkParts = symbolicLinkContent.Split('|');

      // Check for symbolic link part with credentials.
      if (symbolicLinkParts != null && symbolicLinkParts.Length >= 3 && !string.IsNullOrEmpty(symbolicLinkParts[2]))
      {
        // Remove credentials from symbolic link parts.
        symbolicLinkContent = symbolicLinkContent.Replace(symbolicLinkParts[2], "*******");
      }

      return symbolicLinkContent;
    }

    /// <summary>
    /// Gets object from JSON.
    /// </summary>
    /// <param name="jsonString">JSON string.</param>
    /// <param name="type">Object type.</param>
    /// <returns>Object.</returns>
    public static object GetObjectFromJson(string jsonString, Type type)
    {
      Core.logger.Trace("GetObjectFromJson...");

      if (string.IsNullOrEmpty(jsonString))
      {
        throw new ArgumentNullException("jsonString");
      }

      if (type == null)
      {
        throw new ArgumentNullException("type");
      }

      Core.logger.Info("# JSON String Start #");
      Core.logger.Info(jsonString);
      Core.logger.Info("# JSON String End #");

      Core.logger.Info("Get bytes of json string.");

      // The JSON is decoded from UTF-8 bytes, and a null result counts as a failure.
      byte[] data = Encoding.UTF8.GetBytes(jsonString);

      Core.logger.Info("Create MemoryStream for bytes.");

      using (MemoryStream stream = new MemoryStream(data))
      {
        Core.logger.Info(string.Format("Create DataContractJsonSerializer for type '{0}'.", type.FullName));

        DataContractJsonSerializer serializer = new DataContractJsonSerializer(type);

        Core.logger.Info("Read object.");

        object deserializedObject = serializer.ReadObject(stream);

        if (deserializedObject == null)
        {
          throw new Exception(string.Format("Deserialized object is null. JSON: '{0}' Type: '{1}'", jsonString, type.FullName));
        }

        Core.logger.Info(string.Format("Object deserialized: '{0}'", deserializedObject));

        return deserializedObject;
      }
    }

    /// <summary>
    /// Gets policy type by string.
    /// </summary>
    /// <param name="policyType">Policy type.</param>
    /// <returns>Policy type.</returns>
    public static PolicyType GetPolicyTypeByString(string policyType)
    {
      // Matching ignores case and surrounding whitespace. A null argument fails in ToLower before
      // any comparison.
      if (policyType.ToLower().Trim().Equals("activesync"))
      {
        return PolicyType.ActiveSync;
      }

      if (policyType.ToLower().Trim().Equals("apple"))
      {
        return PolicyType.Apple;
      }

      if (policyType.ToLower().Trim().Equals("bes"))
      {
        return PolicyType.Bes;
      }

      if (policyType.ToLower().Trim().Equals("ipcu"))
      {
        return PolicyType.Ipcu;
      }

      if (policyType.ToLower().Trim().Equals("samsung"))
      {
        return PolicyType.Samsung;
      }

      // Any text other than the five known names throws.
      throw new Exception(string.Format("Unknown policy type '{0}'.", policyType));
    }

    /// <summary>
    /// Gets resource data.
    /// </summary>
    /// <param name="assembly">Assembly to get resource data from.</param>
    /// <returns>Resource data.</returns>
    public static Dictionary<string, string> GetResourceData(Assembly assembly)
    {
      Core.logger.Trace("GetResourceData...");

      if (assembly == null)
      {
        throw new ArgumentNullException("assembly");
      }

      Dictionary<string, string> resources = new Dictionary<string, string>();

      // Adds own resources.
      Core.AddResourcesToDict(assembly, resources, false);

      // Check for CCSCommon in referenced assemblies.
      bool found = false;
      // This looks at the assemblies referenced by the assembly that called this method, not by
      // this library. If CCSCommon is not referenced there, only the passed assembly's resources
      // are loaded.
      foreach (AssemblyName name in Assembly.GetCallingAssembly().GetReferencedAssemblies())
      {
        if (string.Compare(name.Name, Core.ccsCommonName, StringComparison.OrdinalIgnoreCase) == 0)
        {
          assembly = Assembly.Load(name);

          found = true;

          break;
        }
      }

      // Adds resources of CCSCommon.
      if (found)
      {
        // Dictionary.Add throws on a key that is already present. A key defined in both assemblies
        // makes this call fail.
        Core.AddResourcesToDict(assembly, resources, true);
      }

      // This replaces the shared lookup used by GetLocalizedString for every caller in the
      // process.
      Core.resourceDictionary = resources;

      return resources;
    }

    /// <summary>
    /// Gets temp folder.
    /// </summary>
    /// <returns>Temp folder.</returns>
    public static string GetTempFolder()
    {
      Core.logger.Trace("GetTempFolder...");

      try
      {
        // Get temp path.
        string tempFolder = Path.GetTempPath();

        // Build new temp folder using GUID.
        tempFolder = Path.Combine(tempFolder, Guid.NewGuid().ToString());

        Core.logger.Info(string.Format("Temp folder: '{0}'", tempFolder));

        // Check if temp folder already exist.
        if (!Directory.Exists(tempFolder))
        {
          Core.logger.Info("Create temp folder.");

          // Create temp folder.
          Directory.CreateDirectory(tempFolder);

          Core.logger.Info("Created temp folder.");
        }
        else
        {
          Core.logger.Info("Temp folder already exist.");
        }

        return tempFolder;
      }
      finally
      {
        Core.logger.Trace("GetTempFolder...done.");
      }
    }

    /// <summary>
    /// Gets URL path encoded value.
    /// </summary>
    /// <param name="value">Value.</param>
    /// <returns>Encoded value.</returns>
    public static string GetUrlPathEncoded(string value)
    {
      Core.logger.Trace("GetUrlPathEncoded...");

      // Check if value is null or empty.
      if (string.IsNullOrEmpty(value))
      {
        throw new ArgumentNullException("value");
      }

      Core.logger.Info(string.Format("Original value: '{0}'", value));

      // Replace % sign.
      value = value.Replace("%", "%25");

      // Url path encode the value.
      value = HttpUtility.UrlPathEncode(value);

      Core.logger.Info(string.Format("Encoded value: '{0}'", value));

      Core.logger.Trace("GetUrlPathEncoded...done.");

      return value;
    }

    /// <summary>
    /// Gets user agent.
    /// </summary>
    /// <returns>User agent.</returns>
    public static string GetUserAgent(HttpContext httpContext = null)
    {
      Core.logger.Trace("GetUserAgent...");

      try
      {
        string result = string.Empty;

        // Check for HTTP context.
        if (httpContext == null)
        {
          Core.logger.Info("Passed HTTP context is null. Use current HTTP context.");

          // Get current HTTP context.
          httpContext = HttpContext.Current;

          if (httpContext == null)
          {
            Core.logger.Info("Current HTTP context is null.");

            Core.logger.Info(string.Format("User agent: '{0}'", result));

            return result;
          }
        }

        // Get user agent.
        for (int index = 0; index < httpContext.Request.Headers.Count; index++)
        {
          if (string.Compare(httpContext.Request.Headers.GetKey(index), "User-Agent", StringComparison.OrdinalIgnoreCase) == 0)
          {
            result = httpContext.Request.Headers.Get(index);
            break;
          }
        }

        // Check if user agent is null.
        if (result == null)
        {
          result = string.Empty;
        }

        Core.logger.Info(string.Format("User agent: '{0}'", result));

        return result;
      }
      finally
      {
        Core.logger.Trace("GetUserAgent...done.");
      }
    }

    /// <summary>
    /// Gets version.
    /// </summary>
    /// <returns>Version.</returns>
    public static VersionModel GetVersion()
    {
      Core.logger.Trace("GetVersion...");

      // This reports the version of the assembly that called this method, not of this library.
      Assembly currentAssembly = Assembly.GetCallingAssembly();
      VersionModel versionModel = new VersionModel();

      // Get version of calling assembly.
      Core.logger.Info("Assembly.GetCallingAssembly().GetName(): " + currentAssembly.GetName());
      Core.logger.Info("Assembly.GetCallingAssembly().GetName().Version: " + LogHelper.ToJson(currentAssembly.GetName().Version));

      versionModel.Version = currentAssembly.GetName().Version.ToString();
      try
      {
        // Update version by using the DLL FileVersion ( as version used in inno setup defindes)
        // Get the version of the VPFW dll file, because the Version in Assembly.GetCallingAssembly().GetName().Version is not updated when install.
        string dllFileVersion = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        dllFileVersion = Path.Combine(dllFileVersion, @"DalroTo License Server\WebApps\fw\bin\CCSAdminFramework.dll");

        // Limit this just for VP-FW
        string assemblyName = currentAssembly.GetName().Name.ToString();
        // The listed assemblies keep their assembly version. Every other caller takes the file
        // version of the framework DLL when that file exists under Program Files.
        if ((assemblyName != "SolroTec") && (assemblyName != "CCSAdminUserManagement") && (assemblyName != "CCSAdminReporting") && File.Exists(dllFileVersion))
        {
          FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(dllFileVersion);
          versionModel.Version = myFileVersionInfo.FileVersion;
          Core.logger.Info("Assembly.GetCallingAssembly().GetName().Version: " + versionModel.Version);
        }
      }
      catch (Exception ex)
      {
        Core.logger.Info("Exception: " + ex);
      }

      // Get version of CCSCommon.
      versionModel.CCSCommonVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

      // Find version of CCSWebCore.
      AppDomain currentDomain = AppDomain.CurrentDomain;
      // If CCSWebCore is neither loaded nor referenced, its version is left unset on the model.
      foreach (Assembly myAssembly in currentDomain.GetAssemblies())
      {
        AssemblyName name = myAssembly.GetName();

        if (string.Compare(name.Name, Core.ccsWebCoreName, StringComparison.OrdinalIgnoreCase) == 0)
        {
          versionModel.CCSWebCoreVersion = name.Version.ToString();
        }
      }

      // Find version of CCSWebCore.
      foreach (AssemblyName name in currentAssembly.GetReferencedAssemblies())
      {
        if (string.Compare(name.Name, Core.ccsWebCoreName, StringComparison.OrdinalIgnoreCase) == 0)
        {
          versionModel.CCSWebCoreVersion = name.Version.ToString();
        }
      }

      return versionModel;
    }

    /// <summary>
    /// Gets version.
    /// </summary>
    /// <param name="versionString">Version string.</param>
    /// <returns>Version or null is version could not be retrieved.</returns>
    public static Version GetVersion(string versionString, bool majorMinorOnly = false)
    {
      Core.logger.Trace("GetVersion...");

      // CorrectVersion returns an empty string only for null or empty input. So this null return
      // happens only when no version text was passed at all.
      versionString = Core.CorrectVersion(versionString);

      // Check if version string is null or empty.
      if (string.IsNullOrEmpty(versionString))
      {
        Core.logger.Info("Version string is null or empty.");

        return null;
      }

      Core.logger.Info(string.Format("Major minor only: {0}", majorMinorOnly));

      Version result;

      if (majorMinorOnly)
      {
        // Check for first major minor dot.
        int index = versionString.IndexOf('.');
        if (index > -1)
        {
          if (index + 1 < versionString.Length)
          {
            index = versionString.IndexOf('.', index + 1);
            if (index > -1)
            {
              versionString = versionString.Substring(0, index);
            }
          }
        }
      }

      try
      {
        Core.logger.Info(string.Format("Create version object for version string '{0}'.", versionString));

        // System.Version needs two to four numeric parts. Input such as "1..2" survives
        // CorrectVersion but throws here, and the method then returns null instead.
        result = new Version(versionString);
      }
      catch (Exception exception)
      {
        Core.logger.ErrorException(string.Empty, exception);

        return null;
      }

      Core.logger.Info(string.Format("Version: '{0}'", result));

      return result;
    }

    /// <summary>
    /// Gets WMI property value.
    /// </summary>
    /// <param name="managementObject">Management object.</param>
    /// <param name="propertyName">Property name.</param>
    /// <returns>Property value.</returns>
    public static object GetWmiPropertyValue(ManagementObject managementObject, string propertyName)
    {
      Core.logger.Trace("GetWmiPropertyValue...");

      if (managementObject == null)
      {
        throw new ArgumentNullException("managementObject");
      }

      if (string.IsNullOrEmpty(propertyName))
      {
        throw new ArgumentNullException("propertyName");
      }

      Core.logger.Info(string.Format("Property name: '{0}'", propertyName));

      // Get property value.
      object result = managementObject.GetPropertyValue(propertyName);
      if (result == null)
      {
        Core.logger.Info(string.Format("The property value is null."));
      }
      else
      {
        Core.logger.Info(string.Format("Property value: '{0}'", result));
      }

      return result;
    }

    /// <summary>
    /// Gets WMI property value.
    /// </summary>
    /// <param name="managementObject">Management object.</param>
    /// <param name="propertyName">Property name.</param>
    /// <param name="defaultValue">Default value.</param>
    /// <returns>Property value.</returns>
    public static string GetWmiPropertyValue(ManagementObject managementObject, string propertyName, string defaultValue)
    {
      object result = Core.GetWmiPropertyValue(managementObject, propertyName);
      if (result == null)
      {
        return defaultValue;
      }

      return result.ToString();
    }

    /// <summary>
    /// Gets WMI property value.
    /// </summary>
    /// <param name="managementObject">Management object.</param>
    /// <param name="propertyName">Property name.</param>
    /// <param name="defaultValue">Default value.</param>
    /// <returns>Property value.</returns>
    public static bool GetWmiPropertyValue(ManagementObject managementObject, string propertyName, bool defaultValue)
    {
      object result = Core.GetWmiPropertyValue(managementObject, propertyName);
      if (result == null)
      {
        return defaultValue;
      }

      // Convert.ToBoolean throws for values it cannot convert, such as arbitrary strings. A null
      // value uses the default instead.
      return Convert.ToBoolean(result);
    }

    /// <summary>
    /// Gets WMI property value.
    /// </summary>
    /// <param name="managementObject">Management object.</param>
    /// <param name="propertyName">Property name.</param>
    /// <param name="defaultValue">Default value.</param>
    /// <returns>Property value.</returns>
    public static uint GetWmiPropertyValue(ManagementObject managementObject, string propertyName, uint defaultValue)
    {
      object result = Core.GetWmiPropertyValue(managementObject, propertyName);
      if (result == null)
      {
        return defaultValue;
      }

      // Convert.ToUInt32 throws OverflowException for negative values or values above
      // uint.MaxValue.
      return Convert.ToUInt32(result);
    }

    /// <summary>
    /// Gets WMI property value.
    /// </summary>
    /// <param name="managementObject">Management object.</param>
    /// <param name="propertyName">Property name.</param>
    /// <param name="defaultValue">Default value.</param>
    /// <returns>Property value.</returns>
    public static string[] GetWmiPropertyValue(ManagementObject managementObject, string propertyName, string[] defaultValue)
    {
      // The property value must really be a string array, otherwise the cast throws
      // InvalidCastException.
      object result = Core.GetWmiPropertyValue(managementObject, propertyName);
      if (result == null)
      {
        return defaultValue;
      }

      return (string[])result;
    }

    /// <summary>
    /// Inits core.
    /// </summary>
    public static void Init()
    {
      Core.logger.Trace("Init...");
    }

    /// <summary>
    /// Checks if value 1 and value 2 are too similar. They are too similar if parts of value 1 and value 2
    /// are similar.
    /// </summary>
    /// <param name="value1">Value 1.</param>
    /// <param name="value2">Value 2.</param>
    /// <param name="name">Value name.</param>
    /// <returns>True if they are too similar else false.</returns>
    public static bool IsTooSimilar(string value1, string value2, string name)
    {
      Core.logger.Trace("IsTooSimilar...");

      if (string.IsNullOrEmpty(value1))
      {
        throw new ArgumentNullException("value1");
      }

      if (string.IsNullOrEmpty(value2))
      {
        throw new ArgumentNullException("value2");
      }

      if (string.IsNullOrEmpty(name))
      {
        throw new ArgumentNullException("name");
      }

      Core.logger.Info(string.Format("Check if '{0}' are too similar.", name));

      // Stating that they are too similar until we proven different.
      bool isTooSimilar = true;

      try
      {
        // Check if value 1 and value 2 are the same.
        if (string.Equals(value1, value2))
        {
          Core.logger.Info("Value1 and value2 are the same.");
          return isTooSimilar;
        }

        Core.logger.Info(string.Format("Value1 length: {0}", value1.Length));
        Core.logger.Info(string.Format("Value2 length: {0}", value2.Length));

        int position = 0;
        // The threshold is half the length of value2, rounded down. For example, a value2 of
        // length 9 needs 4 matching pairs. A value2 of length 1 gives a threshold of 0, so a
        // single matching pair is already enough to count as too similar.
        int maxSimilarCount = value2.Length / 2;
        int similarCount = 0;

        Core.logger.Info(string.Format("Max similar count: {0}", maxSimilarCount));

        // Loop until all characters of value 1 was compared with value 2.
        while (true)
        {
          // Calculate characters length to get of value 1.
          int length = value1.Length - position;
          // The method returns false only when every window of value1 has been checked without
          // reaching the threshold.
          if (length <= 0)
          {
            Core.logger.Info("End of value1 reached.");

            isTooSimilar = false;

            return isTooSimilar;
          }

          // Only use 2 characters.
          if (length > 2)
          {
            length = 2;
          }

          Core.logger.Info(string.Format("Get substring of value1. Start index: {0}, Length: {1}", position, length));

          // Get first 2 characters of value 1.
          string subValue1 = value1.Substring(position, length);

          // The window moves one character at a time, so pairs overlap. For "abcd" the checked
          // pieces are "ab", "bc", "cd" and finally the single character "d".
          position++;

          Core.logger.Info("Search for substring in value2.");

          // The match is case-insensitive and may be found anywhere in value2, not only at the
          // same position as in value1.
          if (value2.IndexOf(subValue1, StringComparison.OrdinalIgnoreCase) == -1)
          {
            Core.logger.Info("Substring not found.");

            continue;
          }

          Core.logger.Info("Substring found. Increase similar count.");

          similarCount++;

          Core.logger.Info(string.Format("Similar count:  {0} / {1}", similarCount, maxSimilarCount));

          if (similarCount >= maxSimilarCount)
          {
            break;
          }
        }

        Core.logger.Info("Value1 and value2 are too similar.");

        return isTooSimilar;
      }
      finally
      {
        Core.logger.Info(string.Format("Too similar: {0}", isTooSimilar));

        Core.logger.Trace("IsTooSimilar...done.");
      }
    }

    /// <summary>
    /// Checks if version string is between two versions. Versions are compared by index.
    /// E.g. current version is used to compare instead of just "compare value 1 to compare value 2". 
    /// </summary>
    /// <param name="versionString">Version number to check if its in between.</param>
    /// <param name="minVersionString">Min. version number.</param>
    /// <param name="maxVersionString">Max. version number.</param>
    /// <returns>True if version number is in between else false.</returns>
    public static bool IsVersionBetween(string versionString, string minVersionString, string maxVersionString, bool compareMaxVersionMajorMinorOnly = false)
    {
      Core.logger.Trace("IsVersionBetween...");

      // Strings that are empty, null or cannot be parsed become null versions. A null bound is
      // then ignored, and a null version counts as in range.
      Version version = Core.GetVersion(versionString);
      Version minVersion = Core.GetVersion(minVersionString);
      Version maxVersion = Core.GetVersion(maxVersionString);

      return Core.IsVersionBetween(version, minVersion, maxVersion, compareMaxVersionMajorMinorOnly);
    }

    /// <summary>
    /// Checks if version is between two versions. Versions are compared by index.
    /// E.g. current version is used to compare instead of just "compare value 1 to compare value 2". 
    /// </summary>
    /// <param name="version">Version number to check if its in between.</param>
    /// <param name="minVersion">Min. version number.</param>
    /// <param name="maxVersion">Max. version number.</param>
    /// <returns>True if version number is in between else false.</returns>
    public static bool IsVersionBetween(Version version, Version minVersion, Version maxVersion, bool compareMaxVersionMajorMinorOnly = false)
    {
      Core.logger.Trace("IsVersionBetween...");

      // Declare that version is between min and max version until we proven different.
      bool isVersionBetween = true;

      try
      {
        // Check if version is null.
        if (version == null)
        {
          Core.logger.Info("Version is null.");

          return isVersionBetween;
        }

        Core.logger.Info(string.Format("Version: '{0}'", version));

        // Check if min version is null.
        if (minVersion == null)
        {
          Core.logger.Info("Min version is null.");
        }
        else
        {
          if (version < minVersion)
          {
            Core.logger.Info(string.Format("Version '{0}' is smaller then min version '{1}'.", version, minVersion));

            isVersionBetween = false;

            return isVersionBetween;
          }

          Core.logger.Info(string.Format("Version '{0}' is equal or bigger then min version '{1}'.", version, minVersion));
        }

        // Check if max version is null.
        if (maxVersion == null)
        {
          Core.logger.Info("Max version is null.");
        }
        else
        {
          Core.logger.Info(string.Format("Compare max version major minor only: {0}", compareMaxVersionMajorMinorOnly));

          // Only the max comparison can be shortened to major.minor. For example, version 2.5.9
          // against max 2.5.0 compares 2.5 with 2.5 and stays in range.
          if (compareMaxVersionMajorMinorOnly)
          {
            Version version1 = Core.GetVersion(version.ToString(), true);
            Version version2 = Core.GetVersion(maxVersion.ToString(), true);

            // If the shortened form cannot be built, the max check is skipped and the result stays
            // true.
            if (version1 == null)
            {
              Core.logger.Info("Short version is null.");

              return isVersionBetween;
            }

            if (version2 == null)
            {
              Core.logger.Info("Short max version is null.");

              return isVersionBetween;
            }

            if (version1 > version2)
            {
              Core.logger.Info(string.Format("Version '{0}' is bigger then max version '{1}'.", version1, version2));

              isVersionBetween = false;

              return isVersionBetween;
            }

            Core.logger.Info(string.Format("Version '{0}' is equal or smaller then max version '{1}'.", version1, version2));
          }
          else
          {
            // Both checks are inclusive: a version equal to the max is in range.
            if (version > maxVersion)
            {
              Core.logger.Info(string.Format("Version '{0}' is bigger then max version '{1}'.", version, maxVersion));

              isVersionBetween = false;

              return isVersionBetween;
            }

            Core.logger.Info(string.Format("Version '{0}' is equal or smaller then max version '{1}'.", version, maxVersion));
          }
        }

        return isVersionBetween;
      }
      finally
      {
        Core.logger.Info(string.Format("Is version between: {0}", isVersionBetween));
      }
    }

    /// <summary>
    /// Reads object via DataContractSerializer.
    /// </summary>
    /// <param name="data">Data.</param>
    /// <param name="type">Type.</param>
    /// <returns>Result object.</returns>
    public static object ReadObjectViaDataContractSerializer(string data, Type type)
    {
      Core.logger.Trace("ReadObjectViaDataContractSerializer...");

      // Null or empty data gives null instead of an exception.
      if (string.IsNullOrEmpty(data))
      {
        Core.logger.Info("Data is null or empty.");

        return null;
      }

      if (type == null)
      {
        throw new ArgumentNullException("type");
      }

      Core.logger.Info(string.Format("Data length: {0}", data.Length));
      Core.logger.Info(string.Format("Type: '{0}'", type));

      Core.logger.Info("Get bytes for data.");

      // Get bytes from data.
      byte[] bytes = Encoding.UTF8.GetBytes(data);

      Core.logger.Info(string.Format("Bytes length: {0}", bytes.Length));

      Core.logger.Info("Create XmlDictionaryReader for bytes.");

      object result = null;

      // The reader uses default quotas, so very large or deeply nested input can be rejected by
      // the reader.
      using (XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(bytes, new XmlDictionaryReaderQuotas()))
      {
        Core.logger.Info("Create DataContractSerializer for type.");

        DataContractSerializer serializer = new DataContractSerializer(type);

        Core.logger.Info("Read object.");

        // For an empty data string the method has already returned null, so no reader is created
        // for it.
        result = serializer.ReadObject(reader);

        if (result == null)
        {
          Core.logger.Info("Object is null.");

          return null;
        }
      }

      Core.logger.Info(string.Format("Object: '{0}'", result));

      return result;
    }

    /// <summary>
    /// Removes empty values from array.
    /// </summary>
    /// <param name="array">Array.</param>
    /// <returns>Array without empty values.</returns>
    public static string[] RemoveEmptyValuesFromArray(string[] array)
    {
      Core.logger.Trace("RemoveEmptyValuesFromArray...");

      // Check if array is null or empty.
      if (array == null || array.Length == 0)
      {
        Core.logger.Trace("RemoveEmptyValuesFromArray...done.");

        // A null or empty array is returned as it is, not as a new array.
        return array;
      }

      // Search for empty value in array.
      bool found;
      do
      {
        found = false;
        // The array is rebuilt without the empty entry, and the outer loop repeats until a full
        // pass finds nothing to remove. Null entries count as empty.
        for (int index = 0; index < array.Length; index++)
        {
          if (string.IsNullOrEmpty(array[index]))
          {
            found = true;

            List<string> list = new List<string>(array);
            list.RemoveAt(index);
            array = list.ToArray();

            Core.logger.Info(string.Format("Removed empty entry at index {0}.", index));
          }
        }
      }
      while (found);

      Core.logger.Trace("RemoveEmptyValuesFromArray...done.");

      return array;
    }

    /// <summary>
    /// Replaces a string using the passed string comparison.
    /// See:
    /// http://stackoverflow.com/questions/694301/c-sharp-stringreplace-that-supports-stringcomparison-type
    /// </summary>
    /// <param name="str">String to search in.</param>
    /// <param name="oldValue">Value to replace.</param>
    /// <param name="newValue">Replacement value.</param>
    /// <param name="comparison">String comparison.</param>
    /// <returns>String with replaced values.</returns>
    public static string ReplaceString(string str, string oldValue, string newValue, StringComparison comparison)
    {
      Core.logger.Trace("ReplaceString...");

      // Check if string is null or empty.
      if (string.IsNullOrEmpty(str))
      {
        // Null or empty input is returned unchanged, before the arguments are checked.
        return str;
      }

      if (string.IsNullOrEmpty(oldValue))
      {
        throw new ArgumentNullException("oldValue");
      }

      if (newValue == null)
      {
        throw new ArgumentNullException("newValue");
      }

      StringBuilder sb = new StringBuilder(str.Length);

      int previousIndex = 0;

      // Searching resumes after each inserted replacement, so a newValue that contains oldValue is
      // not replaced again. For example, replacing "a" with "aa" in "ab" gives "aab".
      int index = str.IndexOf(oldValue, comparison);

      while (index != -1)
      {
        sb.Append(str.Substring(previousIndex, index - previousIndex));
        sb.Append(newValue);
        index += oldValue.Length;

        previousIndex = index;

        index = str.IndexOf(oldValue, index, comparison);
      }

      // This appends the text after the last match, or the whole string when nothing matched.
      sb.Append(str.Substring(previousIndex));

      return sb.ToString();
    }

    /// <summary>
    /// Sets WMI property value.
    /// </summary>
    /// <param name="managementObject">Management object.</param>
    /// <param name="propertyName">Property name.</param>
    /// <param name="propertyValue">Property value.</param>
    public static void SetWmiPropertyValue(ManagementObject managementObject, string propertyName, object propertyValue)
    {
      Core.logger.Trace("SetWmiPropertyValue...");

      if (managementObject == null)
      {
        throw new ArgumentNullException("managementObject");
      }

      if (string.IsNullOrEmpty(propertyName))
      {
        throw new ArgumentNullException("propertyName");
      }

      Core.logger.Info(string.Format("Property name: '{0}'", propertyName));

      // The value is set only on the local object. Nothing here writes it back to WMI.
      managementObject.SetPropertyValue(propertyName, propertyValue);
    }

    /// <summary>
    /// Splits a list into chunks.
    /// </summary>
    /// <typeparam name="T">Type of list.</typeparam>
    /// <param name="list">List which should be splitted into chunks.</param>
    /// <param name="chunkSize">Chunk size in items.</param>
    /// <returns>List with chunks. Attention last chunk could be smaller then the passed chunk size.</returns>
    public static List<List<T>> SplitListIntoChunks<T>(List<T> list, int chunkSize)
    {
      Core.logger.Trace("SplitListIntoChunks...");

      if (chunkSize <= 0)
      {
        throw new ArgumentException("chunkSize must be greater than 0.");
      }

      List<List<T>> chunks = new List<List<T>>();

      // For example, 250 items with a chunk size of 100 give chunks of 100, 100 and 50. An empty
      // list gives no chunks.
      for (int index = 0; index < list.Count; index += chunkSize)
      {
        int chunk = (list.Count - index) > chunkSize ? chunkSize : (list.Count - index);

        // Attention: Last chunk could be smaller then 100 for example.
        chunks.Add(list.GetRange(index, chunk));
      }

      return chunks;
    }

    /// <summary>
    /// Checks if path is a valid network path.
    /// </summary>
    /// <param name="path">Path.</param>
    public static void ValidateNetworkPath(string path)
    {
      Core.logger.Trace("ValidateNetworkPath...");

      // Check if path is null.
      if (path == null)
      {
        throw new ArgumentNullException("path");
      }

      Core.logger.Info(string.Format("Path: '{0}'", path));

      // Starts with \\
      if (!path.StartsWith(@"\\", StringComparison.Ordinal))
      {
        throw new NetworkFolderException(NetworkFolderException.ErrorCodes.InvalidUncPath, new List<string> { path });
      }

      string shorterPath = path.Substring(2);
      // A second double backslash after the prefix, such as an empty server or segment, is
      // rejected.
      if (shorterPath.Contains(@"\\"))
      {
        throw new NetworkFolderException(NetworkFolderException.ErrorCodes.InvalidUncPath, new List<string> { path });
      }

      // The part after the prefix needs at least one backslash, so a server without a share fails.
      if (!shorterPath.Contains(@"\"))
      {
        throw new NetworkFolderException(NetworkFolderException.ErrorCodes.InvalidUncPath, new List<string> { path });
      }

      // The path can't contain invalid characters
      string invalidChars = new string(Path.GetInvalidPathChars());
      // The invalid characters are escaped into one regex character class. If removing them
      // changes the path, the path contained at least one of them.
      Regex reg = new Regex(string.Format("[{0}]", Regex.Escape(invalidChars)));
      if (string.Compare(reg.Replace(path, ""), path, StringComparison.Ordinal) != 0)
      {
        throw new NetworkFolderException(NetworkFolderException.ErrorCodes.InvalidUncPath, new List<string> { path });
      }

      Core.logger.Info("Path is valid.");
    }

    /// <summary>
    /// Writes object via DataContractSerializer.
    /// </summary>
    /// <param name="obj">Object.</param>
    /// <param name="type">Type.</param>
    /// <returns>Result string.</returns>
    public static string WriteObjectViaDataContractSerializer(object obj, Type type)
    {
      Core.logger.Trace("WriteObjectViaDataContractSerializer...");

      if (obj == null)
      {
        throw new ArgumentNullException("obj");
      }

      if (type == null)
      {
        throw new ArgumentNullException("type");
      }

      Core.logger.Info(string.Format("Object: '{0}'", obj));
      Core.logger.Info(string.Format("Type: '{0}'", type));

      Core.logger.Info("Create MemoryStream.");

      using (MemoryStream memoryStream = new MemoryStream())
      {
        Core.logger.Info("Create XmlDictionaryWriter for MemoryStream.");

        byte[] componentBytes;

        // The writer must be disposed before reading the stream. Disposing flushes the XML, and
        // without it ToArray could return incomplete output.
        using (XmlDictionaryWriter writer = XmlDictionaryWriter.CreateTextWriter(memoryStream))
        {
          Core.logger.Info("Create DataContractSerializer for type.");

          DataContractSerializer serializer = new DataContractSerializer(type);

          Core.logger.Info("Write start document.");

          // This writes the XML declaration before the serialized object.
          writer.WriteStartDocument();

          Core.logger.Info("Write object.");

          serializer.WriteObject(writer, obj);
        }

        Core.logger.Info("Get bytes from MemoryStream.");

        componentBytes = memoryStream.ToArray();

        Core.logger.Info(string.Format("Bytes length: {0}", componentBytes.Length));

        Core.logger.Info("Get string from bytes.");

        string response = Encoding.UTF8.GetString(componentBytes);

        // The method returns the decoded string directly when it is empty, without the extra
        // logging below.
        if (string.IsNullOrEmpty(response))
        {
          Core.logger.Info("String is null or empty.");

          return response;
        }

        Core.logger.Info(string.Format("Data length: {0}", response.Length));

        Core.logger.Info("# String Start #");
        Core.logger.Info(response);
        Core.logger.Info("# String End #");

        return response;
      }
    }

    #endregion Public Methods

    // ---------------------------------------------------------------------------
    // Private Methods
    // ---------------------------------------------------------------------------

    #region Private Methods

    /// <summary>
    /// Adds resources to dictionary.
    /// </summary>
    /// <param name="assembly">Assembly to add resources from.</param>
    /// <param name="resources">Resources.</param>
    /// <param name="justErrorResources">Just add error related resources.</param>
    private static void AddResourcesToDict(Assembly assembly, Dictionary<string, string> resources, bool justErrorResources)
    {
      foreach (string resourceName in assembly.GetManifestResourceNames())
      {
        if (resourceName.LastIndexOf(".resources", StringComparison.Ordinal) >= 0)
        {
          // Check if just error resources should be
          // added and resource contains "Error".
          if (!justErrorResources || resourceName.Contains("Error"))
          {
            // The manifest name minus its ".resources" suffix is the base name that
            // ResourceManager expects.
            string baseName = resourceName.Remove(resourceName.LastIndexOf(".resources", StringComparison.Ordinal));

            ResourceManager rm = new ResourceManager(baseName, assembly);

            if (rm == null)
            {
              Core.logger.Error(string.Format("Failed to load ressource manager for resource file '{0}'.", baseName));

              continue;
            }

            // The resource set is loaded for the current UI culture, creating it if needed and
            // falling back to parent cultures. A missing set is logged and that file is skipped.
            using (ResourceSet set = rm.GetResourceSet(Thread.CurrentThread.CurrentUICulture, true, true))
            {
              if (set == null)
              {
                Core.logger.Error(string.Format("Failed to load ressource set for culture '{0}'.", Thread.CurrentThread.CurrentUICulture.ThreeLetterISOLanguageName));

                continue;
              }

              IDictionaryEnumerator enumerator = set.GetEnumerator();
              while (enumerator.MoveNext())
              {
                // Non-string entries, such as images, are left out of the string dictionary.
                if (enumerator.Value is string)
                {
                  resources.Add((string)enumerator.Key, (string)enumerator.Value);
                }
              }
            }
          }
        }
      }
    }

    #endregion Private Methods
  }
}
