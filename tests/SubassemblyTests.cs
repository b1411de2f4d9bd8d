using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

// Each test runs the host stand-in under mono in a fresh copy of its build output, since the
// subassembly's static constructor runs once per process.
public class SubassemblyTests : IDisposable
{
    const string Values = " RStO12_Tafel_1_Zeile_2_3_V2020 adbde444a37344faa2b5ef2467e9a29e 13.0.613.0";
    readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

    string Template => Path.Combine(folder, "ProxyDllTemplate.tpl");
    string Library => Path.Combine(folder, "adbde444a37344faa2b5ef2467e9a29e_Proxy.dll");

    public SubassemblyTests()
    {
        // Single throws unless exactly one HostFolder metadata entry exists.
        string hostFolder = typeof(SubassemblyTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "HostFolder").Value;
        Directory.CreateDirectory(folder);
        foreach (string file in Directory.GetFiles(hostFolder))
            File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        // Without this, a library left in the build output would be reused and the first run would
        // not build one.
        File.Delete(Library);
    }

    public void Dispose() => Directory.Delete(folder, true);

    (int exitCode, string output) Run(params string[] methods)
    {
        var start = new ProcessStartInfo("mono") { WorkingDirectory = folder, RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add("Host.exe");
        foreach (string method in methods)
            start.ArgumentList.Add(method);
        using Process process = Process.Start(start);
        // Stderr is drained asynchronously while stdout is read, so neither full pipe can block
        // the child.
        var error = process.StandardError.ReadToEndAsync();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output + error.Result);
    }

    void WriteTemplate(string text, int minutesAfterLibrary)
    {
        File.WriteAllText(Template, text);
        // Callers run once first so the library exists to date against.
        File.SetLastWriteTimeUtc(Template, File.GetLastWriteTimeUtc(Library).AddMinutes(minutesAfterLibrary));
    }

    [Fact]
    public void EachMethodForwardsToItsProxyMethod()
    {
        string[] methods = { "Draw", "GetLogicalNames", "GetInputParameters", "GetOutputParameters" };
        var (exitCode, output) = Run(methods);
        Assert.Equal(0, exitCode);
        // One line per method, in call order, each being the method name followed by Values.
        Assert.Equal(methods.Select(m => m + Values), output.Split('\n', StringSplitOptions.RemoveEmptyEntries));
        Assert.True(File.Exists(Library));
    }

    [Fact]
    public void LibraryIsRebuiltOnlyFromALaterTemplate()
    {
        string original = File.ReadAllText(Template);
        Run("Draw");
        File.Delete(Template);
        // An existing library still serves after its template is gone.
        Assert.Equal("Draw" + Values, Run("Draw").output.Trim());

        // Prefixes "changed " to each output, so "Draw" becomes "changed Draw".
        string changed = original.Replace("methodName + \"", "\"changed \" + methodName + \"");
        WriteTemplate(changed, 0);
        // A template no later than the library leaves the old library in use.
        Assert.Equal("Draw" + Values, Run("Draw").output.Trim());

        WriteTemplate(changed, 1);
        Assert.Equal("changed Draw" + Values, Run("Draw").output.Trim());
    }

    [Fact]
    public void MissingTemplateWithoutLibraryFailsTypeInitialization()
    {
        File.Delete(Template);
        var (exitCode, output) = Run("Draw");
        Assert.NotEqual(0, exitCode);
        Assert.Contains("TypeInitializationException", output);
        Assert.Contains("ProxyDllTemplate.tpl", output);
        Assert.False(File.Exists(Library));
    }

    [Fact]
    public void TemplateThatDoesNotCompileLeavesNoLibrary()
    {
        Run("Draw");
        WriteTemplate("not C#", 1);
        var (exitCode, output) = Run("Draw");
        Assert.NotEqual(0, exitCode);
        Assert.Contains("Failed to compile assembly from source!", output);
        Assert.False(File.Exists(Library));
    }
}
