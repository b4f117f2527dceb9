/*
 * Checks the host's rewrite rules by requesting paths that should end at /echo.ashx and reading
 * the echoed path, query and item lines. It covers rule flags, redirects, forbidden and gone
 * answers, cookies and the rewrite log. Page asserts both status 200 and the final path, so a rule
 * that fails to rewrite fails there.
 */
using System.IO;
using System.Linq;
using Xunit;

[Collection("host")]
public class RewriteTests
{
    readonly Host m_host;
    public RewriteTests(Host host) { m_host = host; }

    string Page(string path)
    {
        Reply reply = m_host.Send(path);
        Assert.Equal(200, reply.Status);
        Assert.Contains("path: /echo.ashx\n", reply.Text);
        return reply.Text;
    }

    [Fact]
    public void InternalRewriteFillsInGroupsVariablesAndQuery()
    {
        string text = Page("/old/abc?z=9");
        // The three query lines must sit together in this order: n from the matched path segment,
        // then s as the client address, then the original z=9.
        Assert.Contains("query n=abc\nquery s=127.0.0.1\nquery z=9\n", text);
        Assert.Contains("query case=1\n", Page("/case/x"));
        Assert.Contains("query neg=1\n", Page("/neg/x"));
        Assert.Contains("query pct=a b$\n", Page("/pct"));
        // no rule matches, the one with an invalid pattern included
        Assert.Equal(404, m_host.Send("/neg/keep").Status);
    }

    [Fact]
    public void FlagsDecideWhichRulesApply()
    {
        Assert.Contains("query chain=x\n", Page("/chain/x"));
        Assert.Contains("query skip=x\n", Page("/skip/x"));
        Assert.Contains("query next=done\n", Page("/next/aaa"));
        Assert.Contains("query last=1\n", Page("/last"));
    }

    [Fact]
    public void FailedChainAndSkipPastTheEnd()
    {
        Assert.Contains("query direct=y\n", Page("/chained/y"));
        Assert.Contains("query end=1\n", Page("/skipend"));
    }

    [Fact]
    public void RedirectsAnswer302AndSameHostIsServedInside()
    {
        Reply reply = m_host.Send("/redir/x");
        Assert.Equal(302, reply.Status);
        // Location is absolute and built from the host's own base URL.
        Assert.Equal(m_host.Url + "/echo.ashx?r=x", reply.Headers["Location"]);
        reply = m_host.Send("/away");
        Assert.Equal(302, reply.Status);
        Assert.StartsWith("http://example.invalid", reply.Headers["Location"]);
        // Unlike /away, this target is on the same host, so it is answered directly with 200
        // instead of a redirect.
        Assert.Contains("query same=1\n", Page("/same"));
    }

    [Fact]
    public void ForbiddenAndGone()
    {
        Assert.Equal(403, m_host.Send("/forbidden").Status);
        Assert.Equal(410, m_host.Send("/gone").Status);
    }

    [Fact]
    public void EnvReachesLaterRulesAndThePageAndCookieIsSent()
    {
        Reply reply = m_host.Send("/env");
        Assert.Contains("query v=hello\n", reply.Text);
        Assert.Contains("item MYVAR=hello\n", reply.Text);
        Assert.Equal("ck=hello; domain=.example.test; path=/p", reply.Headers["Set-Cookie"]);
    }

    [Fact]
    public void AppliedRulesAreLogged()
    {
        Page("/old/logged");
        // The expected log line ends with a space before the CRLF.
        Assert.Contains(Directory.GetFiles(m_host.Temp, "tmp*.tmp"),
            file => File.ReadAllText(file).Contains("RewriteRules lead to /echo.ashx?n=logged&s=127.0.0.1 \r\n"));

        // concurrent requests each log their own whole line once
        m_host.Run("bash", "-c 'seq 0 999 | xargs -P 100 -I{} curl -s -o /dev/null " + m_host.Url + "/old/many{}'").WaitForExit();
        // ReadAllLines drops the CRLF, so each expected line keeps only its trailing space.
        string[] lines = Directory.GetFiles(m_host.Temp, "tmp*.tmp").SelectMany(file => File.ReadAllLines(file)).ToArray();
        for (int i = 0; i < 1000; ++i)
            Assert.Single(lines, "RewriteRules lead to /echo.ashx?n=many" + i + "&s=127.0.0.1 ");
    }
}
