/*
 * Drives AutoUpdate end to end against a local HttpListener that serves files the test writes into
 * a temporary server folder. Each test writes a server manifest and files, builds an updater over
 * an app folder that holds an older local manifest, and then calls the check, download and replace
 * steps in that order. Completion of each step is observed by turning the library's events into
 * TaskCompletionSource tasks that the test thread waits on. The constructor creates the folders,
 * starts the listener and points the request redirect at it, and Dispose stops the listener and
 * deletes everything under the temporary root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using AutoUpdateLibrary;
using Xunit;

/// <summary>
/// Runs AutoUpdate as a host program does, against a local update server: an HttpListener that
/// serves a folder written by the test. The library's server address stays as it is; its https
/// requests reach the listener through a WebRequest prefix, so a request over plain http misses it.
/// </summary>
public class AutoUpdateTests : IDisposable
{
    class LocalServer : IWebRequestCreate
    {
        /// <summary>
        /// Static, so the instance created last sets the address that every redirected request
        /// uses; Create reads it again on each request.
        /// </summary>
        public static string Address;

        public WebRequest Create(Uri uri)
        {
            return WebRequest.CreateDefault(new Uri(Address + uri.PathAndQuery));
        }
    }

    static AutoUpdateTests()
    {
        // The prefix registration is process-wide, and a static constructor runs only once, so it
        // is registered a single time for all tests.
        WebRequest.RegisterPrefix("https://download.vendor.example/", new LocalServer());
    }

    /// <summary>
    /// The standard CRC-32 check value for the ASCII text "123456789", which the tests use as file
    /// content wherever the CRC must match.
    /// </summary>
    const string Crc123456789 = "CBF43926";

    /// <summary>
    /// A fresh GUID per instance gives every test its own folder tree, so files from one test never
    /// affect another.
    /// </summary>
    readonly string root = Path.Combine(Path.GetTempPath(), "autoupdate-" + Guid.NewGuid().ToString("N"));
    readonly string serverFolder;
    readonly string appFolder;
    readonly HttpListener listener = new HttpListener();

    public AutoUpdateTests()
    {
        // WebClient raises its completion through the captured context; without one it uses the
        // thread pool, so the test thread can wait for the events.
        SynchronizationContext.SetSynchronizationContext(null);
        serverFolder = Directory.CreateDirectory(Path.Combine(root, "server")).FullName;
        appFolder = Directory.CreateDirectory(Path.Combine(root, "app")).FullName;

        // Binding to port 0 lets the OS choose a free port; the probe is then stopped so that
        // HttpListener can bind that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        listener.Prefixes.Add("http://*:" + port + "/");
        listener.Start();
        Task.Run(() => ServeFiles());
        // Set only after Start, so the library's first request finds the listener already running.
        LocalServer.Address = "http://127.0.0.1:" + port;
    }

    public void Dispose()
    {
        listener.Close();
        Directory.Delete(root, true);
    }

    void ServeFiles()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            // GetContext throws once Dispose closes the listener, and returning here ends the
            // serving task.
            try { context = listener.GetContext(); }
            catch (Exception) { return; }
            // The library joins its URLs with backslashes: "<server>\\Versions.xml", "<server>\type\en\id".
            string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).Replace('\\', '/');
            // Drops everything up to and including the first "/GamingOSD/" segment, e.g.
            // "/GamingOSD/lib/en/plugin.dll" becomes "lib/en/plugin.dll", and then switches to the
            // platform separator.
            string relative = Regex.Replace(path, "^.*?/GamingOSD/+", "").Replace('/', Path.DirectorySeparatorChar);
            string file = Path.Combine(serverFolder, relative);
            if (File.Exists(file))
            {
                byte[] body = File.ReadAllBytes(file);
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
            else
            {
                // A file missing from the server folder is answered with 404, which the client
                // sees as a failed request.
                context.Response.StatusCode = 404;
            }
            // Closing the response sends it; without this the client would keep waiting for the
            // body.
            context.Response.Close();
        }
    }

    static string Manifest(string updateVersion, params string[] files)
    {
        return "<root version=\"1.0\"><App name=\"OSD\" update_version=\"" + updateVersion + "\">" + string.Concat(files) + "</App></root>";
    }

    static string FileEntry(string id, string type, string directory, string crc, bool culture = false)
    {
        return "<File id=\"" + id + "\" type=\"" + type + "\" Directory=\"" + directory + "\" FileName=\"\" crc=\"" + crc + "\" EnableCulture=\"" + (culture ? "true" : "false") + "\" />";
    }

    void WriteServerFile(string relative, string content)
    {
        string file = Path.Combine(serverFolder, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, content);
    }

    AutoUpdate NewUpdater(string serverManifest)
    {
        // The local manifest lists no files and is pinned at 1.0.0, while the server manifest
        // supplies the version and file entries for each test.
        File.WriteAllText(Path.Combine(appFolder, "Versions.xml"), Manifest("1.0.0"));
        WriteServerFile("Versions.xml", serverManifest);
        return new AutoUpdate(appFolder);
    }

    static T Wait<T>(TaskCompletionSource<T> source)
    {
        // The 30-second limit turns an event that is never raised into an assertion failure
        // instead of a hung test run.
        Assert.True(source.Task.Wait(TimeSpan.FromSeconds(30)), "the event was not raised");
        return source.Task.Result;
    }

    /// <summary>
    /// The library raises its events with the file list, or the failure message, as the sender.
    /// </summary>
    static TaskCompletionSource<T> Expect<T>(out EventHandler handler) where T : class
    {
        var source = new TaskCompletionSource<T>();
        // TrySetResult ignores any later raise of the same event, and the "as" cast yields null
        // when the sender is of another type.
        handler = (sender, e) => source.TrySetResult(sender as T);
        return source;
    }

    static TaskCompletionSource<List<UpdateFile>> Expect(out EventHandler handler)
    {
        return Expect<List<UpdateFile>>(out handler);
    }

    /// <summary>
    /// Checks, then downloads, and returns the message of the failure that must follow.
    /// </summary>
    static string DownloadFailure(AutoUpdate updater)
    {
        // The handlers are assigned through "out", so each one replaces whatever delegate the
        // field held before.
        var available = Expect(out updater.OnFilesDownloadAvailable);
        var failed = Expect<string>(out updater.OnFilesDownloadFailed);
        updater.CheckDownloadAvailableAsync();
        Wait(available);
        updater.DownloadUpdateFilesAsync();
        return Wait(failed);
    }

    [Fact]
    public void CheckDownloadAndReplaceUpdatesTheFileWithABackup()
    {
        WriteServerFile(Path.Combine("lib", "en", "plugin.dll"), "123456789");
        var updater = NewUpdater(Manifest("1.0.1", FileEntry("plugin.dll", "lib", "Plugins", Crc123456789)));
        Directory.CreateDirectory(Path.Combine(appFolder, "Plugins"));
        File.WriteAllText(Path.Combine(appFolder, "Plugins", "plugin.dll"), "v1");
        var available = Expect(out updater.OnFilesDownloadAvailable);
        var downloaded = Expect(out updater.OnFilesUpdateAvailable);
        var completed = Expect(out updater.OnFilesUpdateCompleted);
        var failed = Expect<string>(out updater.OnFilesDownloadFailed);

        updater.CheckDownloadAvailableAsync();
        Assert.Equal("plugin.dll", Wait(available).Single().Id);

        updater.DownloadUpdateFilesAsync();
        // Waits for either outcome first, so that a download failure appears as the assertion
        // message instead of only as a timeout.
        Task.WaitAny(downloaded.Task, failed.Task);
        Assert.False(failed.Task.IsCompleted, failed.Task.IsCompleted ? failed.Task.Result : null);
        Wait(downloaded);
        // Downloaded files are first placed in the Update folder under their id.
        Assert.Equal("123456789", File.ReadAllText(Path.Combine(appFolder, "Update", "plugin.dll")));

        updater.ReplaceUpdateFiles();
        Wait(completed);
        Assert.Equal("123456789", File.ReadAllText(Path.Combine(appFolder, "Plugins", "plugin.dll")));
        // ReplaceUpdateFiles leaves the previous manifest and the previous plugin in Backup and
        // empties the plugin out of Update.
        Assert.True(File.Exists(Path.Combine(appFolder, "Backup", "Versions.xml")));
        Assert.Equal("v1", File.ReadAllText(Path.Combine(appFolder, "Backup", "plugin.dll")));
        Assert.False(File.Exists(Path.Combine(appFolder, "Update", "plugin.dll")));
        var local = new XmlDocument();
        local.Load(Path.Combine(appFolder, "Versions.xml"));
        // The local manifest must now hold the file's entry with the server's CRC.
        var entry = (XmlElement)local.SelectSingleNode("/root/App/File[@id='plugin.dll']");
        Assert.NotNull(entry);
        Assert.Equal(Crc123456789, entry.GetAttribute("crc"));
    }

    [Fact]
    public void DefaultVariantTakesTheEnglishCultureFiles()
    {
        // Only the English culture file exists on the server; the German entry has no file to
        // serve.
        WriteServerFile(Path.Combine("lang", "en", "strings_en.xml"), "123456789");
        var updater = NewUpdater(Manifest("1.0.1",
            FileEntry("strings_en.xml", "lang", "Language\\en", Crc123456789, true),
            FileEntry("strings_de.xml", "lang", "Language\\de", Crc123456789, true)));
        var available = Expect(out updater.OnDefaultFilesDownloadAvailable);
        var downloaded = Expect(out updater.OnFilesUpdateAvailable);

        updater.CheckDefaultDownloadAvailableAsync();
        Assert.All(Wait(available), f => Assert.Equal("strings_en.xml", f.Id));

        updater.DownloadDefaultUpdateFilesAsync();
        Wait(downloaded);
        updater.ReplaceUpdateFiles();
        Assert.Equal("123456789", File.ReadAllText(Path.Combine(appFolder, "Language", "en", "strings_en.xml")));
        // The German entry was never installed, so its directory was never created.
        Assert.False(Directory.Exists(Path.Combine(appFolder, "Language", "de")));
    }

    [Fact]
    public void DownloadWithAWrongCrcFailsAndReplacesNothing()
    {
        // This content does not produce the CRC that the manifest states, so the check after
        // download has to fail.
        WriteServerFile(Path.Combine("lib", "en", "plugin.dll"), "tampered");
        var updater = NewUpdater(Manifest("1.0.1", FileEntry("plugin.dll", "lib", "Plugins", Crc123456789)));
        Assert.Contains("CRC check failed", DownloadFailure(updater));

        updater.ReplaceUpdateFiles();
        // After the failed download no update is pending, so the replace step changes nothing and
        // creates no Backup folder.
        Assert.False(updater.IsFilesUpdateAvailable);
        Assert.False(File.Exists(Path.Combine(appFolder, "Plugins", "plugin.dll")));
        Assert.False(Directory.Exists(Path.Combine(appFolder, "Backup")));
    }

    [Fact]
    public void DownloadIdLeadingOutOfTheUpdateFolderIsRefused()
    {
        // Taken relative to appFolder/Update, the id "..\..\evil.dll" would resolve to
        // root/evil.dll, which the assertion below checks was never written.
        var updater = NewUpdater(Manifest("1.0.1", FileEntry("..\\..\\evil.dll", "lib", "Plugins", Crc123456789)));
        Assert.Contains("is not a valid download name", DownloadFailure(updater));
        Assert.False(File.Exists(Path.Combine(root, "evil.dll")));
    }

    [Fact]
    public void ComputeChecksumIsCrc32()
    {
        var updater = new AutoUpdate(appFolder);
        // ComputeChecksum returns the CRC as an unsigned integer, compared here against the check
        // value in numeric form.
        Assert.Equal(0xCBF43926u, updater.ComputeChecksum(Encoding.ASCII.GetBytes("123456789")));
    }
}
