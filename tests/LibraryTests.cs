/*
 * The libraries' jobs for a caller: BinaryFile, Door, HTTP and FormLib.ContextMenu.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

public class LibraryTests
{
    /// <summary>
    /// -1 builds the file from the stream and true, 0 from the stream and false, and any other
    /// value is passed as a code page, here 1252.
    /// </summary>
    [Theory, InlineData(-1, "plain"), InlineData(0, "Ganymede ガニメデ"), InlineData(1252, "naïve café")]
    public void BinaryFileReadsBackInOrderWhatItWrote(int codePage, string text)
    {
        MemoryStream stream = new MemoryStream();
        BinaryFile.BinaryFile file = codePage < 0 ? new BinaryFile.BinaryFile(stream, true)
            : codePage == 0 ? new BinaryFile.BinaryFile(stream, false) : new BinaryFile.BinaryFile(stream, codePage);
        file.WriteInt16(-2);
        file.WriteInt32(70000);
        file.WriteInt64(1L << 40);
        file.WriteSingle(1.5f);
        file.WriteDouble(-2.25);
        file.WriteBool(true);
        file.WriteByte(200);
        file.WriteString(text);
        // StringToBytes gives the bare bytes with no length in front, so they are read back by
        // count below.
        file.WriteBytes(file.StringToBytes(text));
        file.Position = 0;
        Assert.Equal(new object[] { -2, 70000, 1L << 40, 1.5f, -2.25, true, (byte)200, text },
            new object[] { file.ReadInt16(), file.ReadInt32(), file.ReadInt64(), file.ReadSingle(), file.ReadDouble(), file.ReadBool(), file.ReadByte(), file.ReadString() });
        byte[] buffer = new byte[64];
        // Nothing follows those bytes, so asking for 64 returns just their count, which tells
        // BytesToString how many bytes to turn back into text.
        Assert.Equal(text, file.BytesToString(buffer, 0, file.ReadBytes(buffer, 64)));
        Assert.Equal(file.Length, file.Position);
    }

    [Fact]
    public void BinaryFileEmbedsFilesAndPicturesAndRetrievesThem()
    {
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        string text = Path.Combine(folder, "a.txt"), picture = Path.Combine(folder, "b.png"), copy = Path.Combine(folder, "c.txt");
        File.WriteAllText(text, new string('x', 5000));
        using (Bitmap bitmap = new Bitmap(3, 2))
        {
            bitmap.SetPixel(2, 1, Color.Red);
            bitmap.Save(picture, ImageFormat.Png);
        }
        BinaryFile.BinaryFile file = new BinaryFile.BinaryFile(new MemoryStream(), true);
        // Each embedded entry is an 8-byte length followed by the content, as the Offset calls
        // below show.
        file.EmbedFile(text);
        file.EmbedFile(picture);
        file.EmbedFile(text);
        file.Position = 0;
        file.RetrieveFile(copy);
        Assert.Equal(File.ReadAllBytes(text), File.ReadAllBytes(copy));
        Bitmap retrieved = file.RetrieveImage();
        Assert.Equal(new Size(3, 2), retrieved.Size);
        Assert.Equal(Color.Red.ToArgb(), retrieved.GetPixel(2, 1).ToArgb());
        // Two entries have been read; skipping the third entry's 8-byte length leaves exactly its
        // 5000 bytes.
        file.Offset(8);
        Assert.Equal(5000, file.Length - file.Position);
        file.Position = 0;
        // From the start, 8 + 5000 skips the whole first entry, so the picture comes next.
        file.Offset(8 + 5000);
        Assert.Equal(new Size(3, 2), file.RetrieveImage().Size);
        file.Position = 0;
        // The first length now claims the whole file, which is more than the data after it.
        file.WriteInt64(file.Length);
        foreach (Action retrieve in new Action[] { () => file.RetrieveFile(copy), () => file.RetrieveImage() })
        {
            file.Position = 0;
            Exception thrown = null;
            // Retrieval runs on a background thread joined with a timeout, so a retrieval that
            // hangs on the short data fails the test instead of blocking it; it must end in
            // EndOfStreamException.
            Thread reading = new Thread(() => thrown = Record.Exception(retrieve)) { IsBackground = true };
            reading.Start();
            Assert.True(reading.Join(5000), "A cut container hangs.");
            Assert.IsType<EndOfStreamException>(thrown);
        }
    }

    [Fact]
    public void DoorCreatesObjectsAndWorksTheirPropertiesAndMethods()
    {
        Door.Object o = new Door.Object(false);
        o.CreateNew("System.Text.StringBuilder");
        o.RunMethod("Append", "abc", "System.String");
        // Arguments go as value and type-name pairs: ToString(1, 2) on abc gives the two
        // characters from index 1, bc.
        Assert.Equal("bc", o.RunMethod("ToString", "1", "System.Int32", "2", "System.Int32"));
        // The index follows the value and sets the Chars indexer, so the text becomes zbc.
        o.SetProperty("Chars", "z", 0);
        Assert.Equal('b', o.GetProperty("Chars", 1));
        o.SetProperty("Length", "2");
        Assert.Equal("zb", o.RunMethod("ToString"));
        Door.ObjectArray args = new Door.ObjectArray(2);
        args.SetValue(0, "3", "System.Int32");
        args.SetValue(1, "4.0", "System.Int32");
        // The text 4.0 is accepted as an Int32 of 4; Door's System_Drawing constant is appended to
        // the type name, and args.Value holds the constructor's arguments, giving Size(3, 4).
        o.CreateNew("System.Drawing.Size" + Door.Object.System_Drawing, args.Value);
        Assert.Equal(new Size(3, 4), o.Value);
        o.CreateNew("System.Windows.Forms.Label" + Door.Object.System_Windows_Forms);
        // An enum is set from its name in any case and read back under its proper name; the text
        // False becomes a bool.
        o.SetProperty("TextAlign", "middlecenter");
        o.SetProperty("Visible", "False");
        Assert.Equal(new object[] { "MiddleCenter", false }, new[] { o.GetProperty("TextAlign"), o.GetProperty("Visible") });
        Assert.Null(o.GetProperty("Tag"));
        o.CreateNew("System.Windows.Forms.TabControl" + Door.Object.System_Windows_Forms);
        // A Point sets TabControl.Padding, which is itself a Point, and reads back equal.
        o.SetProperty("Padding", new Point(9, 4));
        Assert.Equal(new Point(9, 4), o.GetProperty("Padding"));
    }

    /// <summary>
    /// Answers one request on 127.0.0.1 with the given status, type and headers, and a body that
    /// tells the request's method, content type, Authorization, X-Planet header and body.
    /// </summary>
    static string Serve(Func<string, string> reply)
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Task.Run(() =>
        {
            // Two connections are answered: the GET test makes two requests, and the POST request
            // is first refused with 401 and then sent again with credentials.
            for (int i = 0; i < 2; i++)
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    string request = "", line;
                    int length = 0;
                    // Header lines are gathered up to the blank line; the name Content-Length:
                    // takes 15 characters, and int.Parse skips the space after it.
                    while ((line = reader.ReadLine()) != "")
                    {
                        request += line + "\n";
                        if (line.StartsWith("Content-Length:"))
                            length = int.Parse(line.Substring(15));
                    }
                    char[] body = new char[length];
                    reader.ReadBlock(body, 0, length);
                    // The reply sees the headers, a blank line and then the body, which is why the
                    // POST echo ends with a blank line followed by orbits.
                    byte[] answer = Encoding.UTF8.GetBytes(reply(request + "\n" + new string(body)));
                    stream.Write(answer, 0, answer.Length);
                }
        });
        return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/planets";
    }

    static string Ok(string body)
    {
        // Content-Length counts UTF-8 bytes: Jupiter ♃ is 8 one-byte characters plus a 3-byte
        // symbol, which makes 11, as the GET test expects.
        return "HTTP/1.1 200 OK\r\nContent-Type: text/plain; charset=utf-8\r\nX-Moons: 4\r\nContent-Length: " +
            Encoding.UTF8.GetByteCount(body) + "\r\nConnection: close\r\n\r\n" + body;
    }

    [Fact]
    public void HttpGetsTheResponseAsAStringAndAsAStream()
    {
        string url = Serve(request => Ok("Jupiter ♃"));
        HTTP.WebResponse response = new HTTP.WebResponse();
        response.Value = new HTTP.WebRequest(url).GetResponse();
        Assert.Equal("Jupiter ♃", response.GetString());
        Assert.Equal(new object[] { 11L, "text/plain; charset=utf-8" }, new object[] { response.ContentLength, response.ContentType });
        Assert.Contains("X-Moons: 4", response.Headers);
        // The response is closed before the second request, which Serve answers on its second
        // connection.
        response.Close();
        response.Value = new HTTP.WebRequest(url).GetResponse();
        Assert.Equal("Jupiter ♃", new StreamReader(response.GetStream()).ReadToEnd());
        response.Close();
    }

    [Fact]
    public void HttpPostsABodyWithItsTypeCredentialsAndHeaders()
    {
        // Without Authorization the server answers 401 with a Basic challenge, so the request has
        // to be sent again with the credentials before it gets the echo.
        string url = Serve(request => request.Contains("Authorization: Basic ") ? Ok(request) :
            "HTTP/1.1 401 Unauthorized\r\nWWW-Authenticate: Basic realm=\"sky\"\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
        HTTP.WebRequest post = new HTTP.WebRequest(url, "sam", "secret");
        post.Method = "POST";
        post.ContentType = "text/plain";
        // The length is set before the body is written, and the write below supplies exactly those
        // 6 bytes.
        post.ContentLength = 6;
        post.AddHeader("X-Planet", "Saturn");
        post.GetStream().Write(Encoding.ASCII.GetBytes("orbits"), 0, 6);
        HTTP.WebResponse response = new HTTP.WebResponse();
        response.Value = post.GetResponse();
        string echoed = response.GetString();
        Assert.StartsWith("POST /planets HTTP/1.1\n", echoed);
        // Basic credentials are the base64 of the user and the password joined by a colon.
        Assert.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("sam:secret")) + "\n", echoed);
        Assert.Contains("X-Planet: Saturn\n", echoed);
        Assert.Contains("Content-Type: text/plain\n", echoed);
        Assert.EndsWith("\n\norbits", echoed);
    }

    [Fact]
    public void ContextMenuCountsItsItemsAndChoosingOneRaisesClick()
    {
        FormLib.ContextMenu menu = new FormLib.ContextMenu();
        menu.AddItem("Mercury");
        menu.AddItem("Venus");
        menu.AddItem("Earth");
        // Removing index 0 drops Mercury, which leaves Venus at 0 and Earth at 1.
        menu.RemoveItem(0);
        Assert.Equal(2, menu.Count);
        object[] sender = null;
        // The menu raises Click with an object array of itself and the event name as sender, as
        // the libraries do.
        menu.Click += (s, e) => sender = (object[])s;
        menu.Value.MenuItems[1].PerformClick();
        Assert.Equal(new object[] { 1, "Earth", menu, "Click" }, new[] { menu.SelectedIndex, menu.SelectedText, sender[0], sender[1] });
    }
}
