/*
 * Drives the bridge end to end. Each test seeds a source-manager folder in which every .bmp file
 * acts as a source: the file name without its extension is the device name, and the file bytes are
 * the scanned page. The test then launches the dll through dotnet with controlled environment
 * variables and checks the exit code and the JSON written to standard output. Run is the single
 * path to the child process, and Source and AssertScan build on it. The constructor creates the
 * per-test folders and Dispose removes them.
 */
namespace Reflex.Twain32Bridge.Tests;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

/// <summary>
/// Runs the built <c>twain32bridge.dll</c> as a child process, with its own
/// <c>NTWAIN_DSM_PATH</c> and <c>TWAIN32BRIDGE_TRACE</c>, as its caller does.
/// </summary>
public sealed class BridgeTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own root, and one
    /// recursive delete in Dispose clears everything the test created.
    /// </summary>
    private readonly string root = Directory.CreateTempSubdirectory("twain32bridge-").FullName;

    /// <summary>
    /// Passed to the child as NTWAIN_DSM_PATH; Source writes the source files here.
    /// </summary>
    private readonly string dsm;

    /// <summary>
    /// Passed as TMPDIR, so the "1" trace setting writes twain32bridge.log here rather than into
    /// the machine's temp folder.
    /// </summary>
    private readonly string temp;

    public BridgeTests()
    {
        dsm = Directory.CreateDirectory(Path.Combine(root, "dsm")).FullName;
        temp = Directory.CreateDirectory(Path.Combine(root, "tmp")).FullName;
    }

    public void Dispose()
    {
        Directory.Delete(root, true);
    }

    [Fact]
    public void ListPrintsSourcesInOrderOrCode3WithoutSourceManager()
    {
        // B is written before A, so the sorted output shows that ordering follows the name and not
        // the creation order.
        Source("Scanner B.bmp", 1);
        Source("Scanner A.bmp", 2);

        var (code, output) = Run(dsm, null, "list");

        Assert.Equal(0, code);
        Assert.Equal("{\"errCode\":0,\"devices\":[\"Scanner A\",\"Scanner B\"]}", output);

        (code, output) = Run(null, null, "list");

        // With NTWAIN_DSM_PATH removed there is no source manager, and the bridge answers with
        // code 3.
        Assert.Equal(3, code);
        Assert.Equal("Unavailable", Parse(output).GetProperty("state").GetString());
    }

    [Fact]
    public void ScanWritesTheSourceBytesAndAnswersThePathAsPassed()
    {
        Source("Flatbed.bmp", 1, 2, 3);

        var (code, output) = Run(dsm, null, "scan", "--device", "Flatbed", "--out", "page.bmp");

        Assert.Equal(0, code);
        Assert.Equal("{\"errCode\":0,\"state\":\"Success\",\"file\":\"page.bmp\"}", output);
        // The relative --out path resolves against the working directory root, while the JSON
        // echoes the path exactly as it was passed.
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(root, "page.bmp")));
    }

    [Fact]
    public void ScanAnswersEachOtherOutcomeWithItsCode()
    {
        Source("Flatbed.bmp", 1);
        // An empty file gives a source with no page, which the bridge reports as Canceled with
        // code 1.
        Source("Closed.bmp");

        AssertScan(1, "Canceled", dsm, "--device", "Closed", "--out", "page.bmp");
        AssertScan(2, "Unavailable", dsm, "--device", "Missing", "--out", "page.bmp");
        // The nowhere folder is never created, so writing the page fails with code 4.
        AssertScan(4, "Failure", dsm, "--device", "Flatbed", "--out", Path.Combine("nowhere", "page.bmp"));
        // A scan without --out still prints Failure JSON with code 10, unlike the bare usage
        // errors tested below.
        AssertScan(10, "Failure", dsm, "--device", "Flatbed");
        AssertScan(3, "Unavailable", null, "--device", "Flatbed", "--out", "page.bmp");
    }

    [Fact]
    public void VersionPrintsTheBuildTag()
    {
        var (code, output) = Run(null, null, "version");

        Assert.Equal(0, code);
        Assert.Equal("MELS-97 / NTwain, (2026-07-23a)", Parse(output).GetProperty("version").GetString());
    }

    [Fact]
    public void UsageErrorsExit10WithNothingOnStandardOutput()
    {
        // A missing or unknown command exits with 10 and prints nothing, so a caller must not
        // parse the output in that case.
        Assert.Equal((10, string.Empty), Run(dsm, null));
        Assert.Equal((10, string.Empty), Run(dsm, null, "eject"));
    }

    [Fact]
    public void TraceGoesToTheNamedFileToTheTempFolderOrNowhere()
    {
        Source("Flatbed.bmp", 1);

        var log = Path.Combine(root, "trace.log");

        // Any value other than "0" or "1" is taken as the path of the log file.
        Run(dsm, log, "list");

        var lines = File.ReadAllText(log);

        Assert.Contains("=== twain32bridge list ===", lines);
        Assert.Contains("source disponible : Flatbed", lines);

        var tempLog = Path.Combine(temp, "twain32bridge.log");

        // "0" turns tracing off; the check is meaningful because the temp folder starts empty in
        // each test.
        Run(dsm, "0", "list");

        Assert.False(File.Exists(tempLog));

        Run(dsm, "1", "list");

        Assert.Contains("=== twain32bridge list ===", File.ReadAllText(tempLog));
    }

    [Fact]
    public void NamesAreEscapedTrimmedAndMatchedWithoutCase()
    {
        // The quote, backslash and tab must come back JSON-escaped. The expected order puts Padded
        // before the lowercase name, which an ordinal sort gives but a case-insensitive sort would
        // not.
        Source("a\"b\\c\td.bmp", 1);
        Source("  Padded  .bmp", 2);

        var (code, output) = Run(dsm, null, "list");

        Assert.Equal(0, code);
        Assert.Equal(new[] { "Padded", "a\"b\\c\td" }, Parse(output).GetProperty("devices").EnumerateArray().Select(d => d.GetString()));

        (code, _) = Run(dsm, null, "scan", "--device", "PADDED", "--out", "page.bmp");

        // PADDED matches the trimmed name, and the page byte 2 proves that the right source was
        // read.
        Assert.Equal(0, code);
        Assert.Equal(new byte[] { 2 }, File.ReadAllBytes(Path.Combine(root, "page.bmp")));
    }

    [Fact]
    public void OptionsComeInAnyOrderAndCaseAndATrailingOneIsMissing()
    {
        Source("Flatbed.bmp", 1);

        Assert.Equal(0, Run(dsm, null, "SCAN", "--OUT", "page.bmp", "--Device", "Flatbed").Code);

        // A trailing --device has no value, so it counts as missing and gives code 10.
        AssertScan(10, "Failure", dsm, "--out", "page.bmp", "--device");
    }

    private void Source(string name, params byte[] page)
    {
        // Scan must copy these bytes unchanged; passing no bytes makes an empty source.
        File.WriteAllBytes(Path.Combine(dsm, name), page);
    }

    private void AssertScan(int expected, string state, string? dsmPath, params string[] options)
    {
        var (code, output) = Run(dsmPath, null, new[] { "scan" }.Concat(options).ToArray());

        Assert.Equal(expected, code);
        // The errCode in the JSON must equal the process exit code.
        Assert.Equal(expected, Parse(output).GetProperty("errCode").GetInt32());
        Assert.Equal(state, Parse(output).GetProperty("state").GetString());
    }

    private static JsonElement Parse(string output)
    {
        return JsonDocument.Parse(output).RootElement;
    }

    private (int Code, string Output) Run(string? dsmPath, string? trace, params string[] args)
    {
        // Using root as the working directory makes a relative --out land inside the per-test
        // folder.
        var start = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = root,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };

        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "twain32bridge.dll"));

        foreach (var arg in args)
        {
            start.ArgumentList.Add(arg);
        }

        Set(start.Environment, "NTWAIN_DSM_PATH", dsmPath);
        Set(start.Environment, "TWAIN32BRIDGE_TRACE", trace);
        Set(start.Environment, "TMPDIR", temp);

        using var process = Process.Start(start)!;

        // Standard error is drained in the background while standard output is read to the end, so
        // a child that fills the error pipe cannot block both sides.
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();

        process.WaitForExit();
        error.Wait();

        return (process.ExitCode, output);
    }

    private static void Set(IDictionary<string, string?> environment, string name, string? value)
    {
        // A null value unsets the variable, so a value inherited from the test runner cannot reach
        // the child.
        if (value == null)
        {
            environment.Remove(name);
        }
        else
        {
            environment[name] = value;
        }
    }
}
