/*
 * Posts multipart/form-data bodies with boundary XYZ to /agent.axd. Its reply lists each field as
 * a param line and each file by name, file name, content type and size. The tests also check that
 * no upload temp file is left behind, including after concurrent uploads and malformed bodies.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

[Collection("host")]
public class UploadTests
{
    readonly Host m_host;
    public UploadTests(Host host) { m_host = host; }

    Reply Post(string body)
    {
        return m_host.Send("/agent.axd", "POST", Encoding.UTF8.GetBytes(body), "multipart/form-data; boundary=XYZ");
    }

    // Temp files other than the rewrite log
    string[] TempFiles()
    {
        // Upload files and rewrite logs share the tmp*.tmp pattern in one directory, so logs are
        // told apart by their opening text.
        return Directory.GetFiles(m_host.Temp, "tmp*.tmp").Where(f => !File.ReadAllText(f).StartsWith("RewriteRules")).ToArray();
    }

    [Fact]
    public void FieldsAndFilesReachTheAgentAndTempFilesGo()
    {
        byte[] big = new byte[300 * 1024];
        new Random(3).NextBytes(big);
        MemoryStream body = new MemoryStream();
        // Writes UTF-8 text into the same stream as the raw bytes, so text and binary parts stay
        // in order.
        Action<string> text = s => { byte[] b = Encoding.UTF8.GetBytes(s); body.Write(b, 0, b.Length); };
        text("--XYZ\r\nContent-Disposition: form-data; name=\"a\"\r\n\r\n1\r\n");
        text("--XYZ\r\nContent-Disposition: form-data; name=\"u\"\r\n\r\né ü\r\n");
        text("--XYZ\r\nContent-Disposition: form-data; name=\"f\"; filename=\"big.bin\"\r\nContent-Type: application/octet-stream\r\n\r\n");
        body.Write(big, 0, big.Length);
        // The leading CRLF ends the binary part. "hello\n" is 6 bytes, matching the size checked
        // below, because the CRLF before the boundary is not counted.
        text("\r\n--XYZ\r\nContent-Disposition: form-data; name=\"g\"; filename=\"né.txt\"\r\nContent-Type: text/plain\r\n\r\nhello\n\r\n--XYZ--\r\n");

        Reply reply = m_host.Send("/agent.axd", "POST", body.ToArray(), "multipart/form-data; boundary=XYZ");
        Assert.Equal(200, reply.Status);
        Assert.Contains("param: a=1\n", reply.Text);
        Assert.Contains("param: u=é ü\n", reply.Text);
        // 307200 is 300 * 1024, so the binary part arrived whole.
        Assert.Contains("file: f, big.bin, application/octet-stream, 307200 bytes\n", reply.Text);
        Assert.Contains("file: g, né.txt, text/plain, 6 bytes\n", reply.Text);
        Assert.Empty(TempFiles());
    }

    [Fact]
    public void ConcurrentUploadsKeepTheirOwnParts()
    {
        string file = new string('x', 100000);
        Reply[] replies = new Reply[6];
        // Six uploads run at once, each with its own n and file name, so a reply holding another
        // request's parts fails.
        System.Threading.Tasks.Parallel.For(0, replies.Length, i => replies[i] = Post(
            "--XYZ\r\nContent-Disposition: form-data; name=\"n\"\r\n\r\n" + i + "\r\n--XYZ\r\nContent-Disposition: form-data; name=\"f\"; filename=\"f" + i + "\"\r\n\r\n" + file + "\r\n--XYZ--\r\n"));
        for (int i = 0; i < replies.Length; ++i)
        {
            Assert.Contains("param: n=" + i + "\n", replies[i].Text);
            // The part has no Content-Type header, so the type between the commas is empty. The
            // 100000 ASCII x characters make 100000 bytes.
            Assert.Contains("file: f, f" + i + ", , 100000 bytes\n", replies[i].Text);
        }
        Assert.Empty(TempFiles());
    }

    [Fact]
    public void MalformedBodiesGiveAnErrorPage()
    {
        Reply reply = Post("--WRONG\r\nContent-Disposition: form-data; name=\"a\"\r\n\r\n1\r\n--WRONG--\r\n");
        Assert.Equal(500, reply.Status);
        Assert.Contains("invalid multipart-body", reply.Text);

        // The part's header name contains a space.
        reply = Post("--XYZ\r\nBad Header: x\r\n\r\n1\r\n--XYZ--\r\n");
        Assert.Equal(500, reply.Status);
        Assert.Contains("invalid field-name", reply.Text);

        // The body has no closing boundary and stops inside a file part, and the failed upload may
        // not leave a temp file.
        reply = Post("--XYZ\r\nContent-Disposition: form-data; name=\"f\"; filename=\"a.txt\"\r\n\r\n12345");
        Assert.Equal(500, reply.Status);
        Assert.Contains("invalid multipart-body", reply.Text);
        Assert.Empty(TempFiles());
    }
}
