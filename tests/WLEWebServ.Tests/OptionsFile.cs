using System;
using System.IO;
using System.Reflection;
using Jaltavan.WLEWebServ;

/// <summary>
/// The service's options file, where WebServerService reads it; put back as it was found on
/// Dispose. Tests that use it or a port share one collection.
/// </summary>
sealed class OptionsFile : IDisposable
{
    public const string Collection = "Options file and ports";

    private readonly string m_FileName = (string)typeof(WebServerService).GetMethod("GetOptionsFileName", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
    private readonly string m_Saved;

    public OptionsFile()
    {
        m_Saved = File.Exists(m_FileName) ? File.ReadAllText(m_FileName) : null;
        Write(null);
    }

    /// <summary>Writes the [Common] section's lines; null removes the file.</summary>
    public void Write(string commonLines)
    {
        if (commonLines == null)
        {
            File.Delete(m_FileName);
            return;
        }
        Directory.CreateDirectory(Path.GetDirectoryName(m_FileName));
        File.WriteAllText(m_FileName, "[Common]\n" + commonLines + "\n");
    }

    public void Dispose()
    {
        Write(null);
        if (m_Saved != null)
        {
            File.WriteAllText(m_FileName, m_Saved);
        }
    }
}
