/*
 * Starts one copy of the site for all test classes and gives them helpers. The constructor copies
 * src, stubs and start into a new temporary folder, runs the start script on port 18080 and polls
 * the login page until it answers; Dispose stops the process tree and deletes the folder. Sql
 * reads and writes the copy's SQLite file directly, and World, Post and PostId build rows on it,
 * while Member signs a Browser up through the pages.
 */
using System.Diagnostics;
using System.Net;
using Microsoft.Data.Sqlite;
using Xunit;

[CollectionDefinition("site")]
public class SiteCollection : ICollectionFixture<Site> { }

// Starts a copy of the site, with its own database and pictures, through the start script.
public sealed class Site : IDisposable
{
    public const string Url = "http://127.0.0.1:18080";
    public static readonly byte[] Png = Convert.FromHexString("89504E470D0A1A0A0000000D4948445200000001000000010806000000");
    /// <summary>
    /// Each run gets its own new temporary folder, removed in Dispose.
    /// </summary>
    public readonly string Dir = Directory.CreateTempSubdirectory("howto-").FullName;
    readonly Process process;
    int next;

    public Site()
    {
        var root = AppContext.BaseDirectory;
        // Walks up from the test output folder to the one holding start; past the file system root
        // GetDirectoryName gives null and Path.Combine throws.
        while (!File.Exists(Path.Combine(root, "start")))
            root = Path.GetDirectoryName(root);
        // The copy drops build output, pictures and any database file, so the site starts without
        // them.
        var copy = $"cp -r src stubs start '{Dir}' && rm -rf '{Dir}'/src/bin '{Dir}'/src/obj '{Dir}'/src/Content '{Dir}'/src/App_Data/*.db";
        Process.Start(new ProcessStartInfo("bash", new[] { "-c", copy }) { WorkingDirectory = root }).WaitForExit();
        var info = new ProcessStartInfo("bash", "start") { WorkingDirectory = Dir };
        info.Environment["PORT"] = "18080";
        process = Process.Start(info);
        using var http = new HttpClient();
        // Polls once a second for at most five minutes; refused connections surface from Result as
        // AggregateException and are skipped, while an exited process or the deadline fails the
        // fixture.
        for (var until = DateTime.Now.AddMinutes(5); ; Thread.Sleep(1000))
        {
            Assert.False(process.HasExited || DateTime.Now > until, "the site did not start");
            try { if (http.GetAsync(Url + "/Home/Log").Result.IsSuccessStatusCode) return; }
            catch (AggregateException) { }
        }
    }

    public void Dispose()
    {
        // Kill(true) ends the script's child processes too, the server among them.
        process.Kill(true);
        Directory.Delete(Dir, true);
    }

    /// <summary>
    /// Interlocked keeps names unique when tests run at once, and the trailing x stops post1x from
    /// being found inside post12x by a Contains check.
    /// </summary>
    public string Unique(string name) => $"{name}{Interlocked.Increment(ref next)}x";

    public long Sql(string sql, params object[] values)
    {
        // Each call opens its own connection to the site's database file.
        using var con = new SqliteConnection("Data Source=" + Path.Combine(Dir, "src/App_Data/howto.db"));
        con.Open();
        using var cmd = con.CreateCommand();
        cmd.CommandText = sql;
        for (int i = 0; i < values.Length; i++)
            cmd.Parameters.AddWithValue("$" + i, values[i]);
        // ExecuteScalar gives the first column of the first row, so INSERT with RETURNING gives
        // the new key; a statement with no row gives null, which Convert.ToInt64 turns into 0.
        return Convert.ToInt64(cmd.ExecuteScalar());
    }

    // A new category, city and member, put straight into the database.
    public (long cat, long city, long mem) World() => (
        Sql("INSERT INTO Category(Cat_Name) VALUES ($0) RETURNING Cat_Id", Unique("cat")),
        Sql("INSERT INTO City(City_Name) VALUES ($0) RETURNING City_Id", Unique("city")),
        Sql("INSERT INTO Member(M_Name, M_Email, M_Password, Role, Rank) VALUES ('Writer', $0, 'pw', 1, 1) RETURNING M_ID", Unique("w")));

    public string Post(long cat, long city, long mem, int likes = 0, int dislikes = 0)
    {
        var title = Unique("post");
        // Written directly so a test can set any like and dislike counts without voting.
        Sql("INSERT INTO Post(Post_Title, Post_Description, Likes, DisLikes, Cat_ID, City_ID, Mem_ID) VALUES ($0, 'text', $1, $2, $3, $4, $5)",
            title, likes, dislikes, cat, city, mem);
        return title;
    }

    public long PostId(string title) => Sql("SELECT Post_ID FROM Post WHERE Post_Title = $0", title);

    // A member signed up through the sign-up page; an admin when role is 2, logged in again after the change.
    public Browser Member(int role = 1)
    {
        var b = new Browser { Email = Unique("m") + "@test.org", Name = Unique("Name") };
        // Sign-up leaves this Browser logged in, its cookie container keeping the session.
        Assert.Equal("/Member/Index", b.Go("/Home/AddUser", "M_Name", b.Name, "M_Email", b.Email, "M_Password", "pw"));
        b.Id = Sql("SELECT M_ID FROM Member WHERE M_Email = $0", b.Email);
        if (role == 2)
        {
            Sql("UPDATE Member SET Role = 2 WHERE M_ID = $0", b.Id);
            Assert.Equal("/Admin/Index", b.Go("/Home/Login", "Email", b.Email, "Password", "pw"));
        }
        return b;
    }

    public Browser Admin() => Member(2);

    // Posts a in (cat, city), b in (cat, city2), c in (cat2, city): each search must find just its own.
    public void CheckSearches(Browser user, string byCategory, string byCity, string byBoth)
    {
        var (cat, city, mem) = World();
        var (cat2, city2, _) = World();
        // By category must find a and b but not c, by city a and c but not b, and by both only a.
        string a = Post(cat, city, mem), b = Post(cat, city2, mem), c = Post(cat2, city, mem);
        Finds(user.Get(byCategory + cat), new[] { a, b }, c);
        Finds(user.Get(byCity + city), new[] { a, c }, b);
        // byBoth is a format with {0} for the category id and {1} for the city id.
        Finds(user.Get(string.Format(byBoth, cat, city)), new[] { a }, b, c);
    }

    static void Finds(string page, string[] found, params string[] missing)
    {
        foreach (var t in found) Assert.Contains(t, page);
        foreach (var t in missing) Assert.DoesNotContain(t, page);
    }

    public static MultipartFormDataContent Picture(string file, params string[] fields)
    {
        // Every picture holds the same PNG bytes under the form field Picture, so tests vary only
        // the file name.
        var form = new MultipartFormDataContent { { new ByteArrayContent(Png), "Picture", file } };
        // fields are name, value pairs; an odd count throws on fields[i + 1].
        for (int i = 0; i < fields.Length; i += 2)
            form.Add(new StringContent(fields[i + 1]), fields[i]);
        return form;
    }

    /// <summary>
    /// Pictures are looked for under Content/Images as img, the member id, and the extension.
    /// </summary>
    public string ImageFile(long id, string ext) => Path.Combine(Dir, $"src/Content/Images/img{id}.{ext}");

    public byte[] Image(long id) => File.ReadAllBytes(ImageFile(id, "png"));

    // The <li> of a list that holds this text.
    public static string Item(string page, string text)
    {
        int at = page.IndexOf(text);
        Assert.True(at >= 0, text + " is not on the page");
        // With no </li> after the text, IndexOf gives -1, the length goes negative and Substring
        // throws.
        return page.Substring(at, page.IndexOf("</li>", at) - at);
    }
}

// A visitor whose session cookie is kept; redirects are not followed, so that their target can be checked.
public sealed class Browser
{
    /// <summary>
    /// Each Browser has its own cookie container, so sessions never mix between Browsers.
    /// </summary>
    readonly HttpClient http = new(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(Site.Url) };
    public long Id;
    public string Email, Name;

    public HttpResponseMessage Send(string path, HttpContent form = null) =>
        (form == null ? http.GetAsync(path) : http.PostAsync(path, form)).Result;

    public string Get(string path, params string[] form)
    {
        var r = Send(path, form.Length == 0 ? null : Form(form));
        Assert.Equal(HttpStatusCode.OK, r.StatusCode);
        // Entities are decoded so names and titles can be matched as typed.
        return WebUtility.HtmlDecode(r.Content.ReadAsStringAsync().Result);
    }

    // The page that a GET (or a POST, with form fields as name, value pairs) sends the visitor to.
    public string Go(string path, params string[] form)
    {
        var r = Send(path, form.Length == 0 ? null : Form(form));
        // Found is HTTP 302; a page or an error fails here.
        Assert.Equal(HttpStatusCode.Found, r.StatusCode);
        return r.Headers.Location.OriginalString;
    }

    static FormUrlEncodedContent Form(string[] pairs) =>
        new(Enumerable.Range(0, pairs.Length / 2).Select(i => KeyValuePair.Create(pairs[2 * i], pairs[2 * i + 1])));
}
