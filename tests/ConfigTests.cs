/*
 * Checks that malformed mod_headers and mod_rewrite sections make Create throw while the
 * configuration loads.
 */
using System;
using System.Xml;
using ELVOZA;
using Xunit;

public class ConfigTests
{
    /// <summary>
    /// Create takes the section as the root element of a parsed XML document.
    /// </summary>
    static XmlNode Section(string xml)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(xml);
        return doc.DocumentElement;
    }

    [Theory]
    [InlineData("<Header><action>shout</action><header>X-A</header><value>v</value></Header>", "unknown action tag shout")]
    [InlineData("<Header><action>set</action><header></header><value>v</value></Header>", "value is empty")]
    [InlineData("<Header><action>unset</action><header>X-A</header><value>v</value></Header>", "header unset takes two arguments")]
    [InlineData("<RequestHeader><action>echo</action><header>X-A</header></RequestHeader>", "header echo only valid on Header directive")]
    [InlineData("<Header><action>set</action><header>X-A</header></Header>", "header requires value")]
    public void HeaderDirectiveErrorsFailTheLoad(string directive, string message)
    {
        // Create gets null for its first two arguments, so only the section decides the outcome;
        // the message need only contain the expected text.
        ArgumentException e = Assert.Throws<ArgumentException>(() =>
            new ModHeaders().Create(null, null, Section("<mod_headers>" + directive + "</mod_headers>")));
        Assert.Contains(message, e.Message);
    }

    [Theory]
    [InlineData("<proxytimeout>soon</proxytimeout>")]
    [InlineData("<RewriteRule><pattern>^/a$</pattern><replacement>/b</replacement><flags>S=two</flags></RewriteRule>")]
    public void RewriteNumbersThatAreNotNumbersFailTheLoad(string directive)
    {
        // Non-numeric values for the proxy timeout and the S= flag must surface as
        // FormatException, not as the ArgumentException the header errors give.
        Assert.Throws<FormatException>(() =>
            new ModRewrite().Create(null, null, Section("<mod_rewrite>" + directive + "</mod_rewrite>")));
    }
}
