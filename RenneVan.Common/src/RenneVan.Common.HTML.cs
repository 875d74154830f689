using System.Text.RegularExpressions;
using System.Web;

namespace RenneVan.Common {
  /// <summary>
  /// HTML wrapper. Wraps a string with HTML utilities like stripping tags.
  /// </summary>
  public class HTML {
    /// <summary>
    /// Fetch the html.
    /// </summary>
    /// <value>HTML string</value>
    public string Html { get; private set; }

    /// <summary>
    /// Automagic overloaded ToString method. See Also: <see cref="Html"/>
    /// </summary>
    /// <returns>Html</returns>
    public override string ToString() {
      return this.Html;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="HTML"/> class.
    /// </summary>
    /// <param name="html">HTML string</param>
    public HTML(string html) {
      if (html != null)
        this.Html = html;
      else
        this.Html = string.Empty;
    }

    /// <summary>
    /// Strips the tags.
    /// </summary>
    /// <param name="length">Length.</param>
    public string stripTags(int length) {
      string html = this.stripTags();
      if (html.Length > 1) {
        if (html.Length > length) {
          html = html.Substring(0, length);
          // With length 100, the search runs back from index 80 for a space; a length below 20
          // searches from index 0.
          int i = html.LastIndexOf(' ', System.Math.Max(0, length - 20));
          // If no space is found, the text stays cut at length characters with no ellipsis.
          if (i > 0) {
            html = html.Substring(0, i) + "...";
          }
        }
      }
      else {
        // Empty or one-character text becomes just the ellipsis.
        html = "...";
      }
      return html;
    }

    /// <summary>
    /// Strips the tags.
    /// </summary>
    public string stripTags() {
      string html = this.Html;
      if (!string.IsNullOrEmpty(html)) {
        // Each tag becomes a space so words on either side stay apart.
        html = Regex.Replace(html, @"<([^>]|\n)*?>", " ");
        // Only CRLF pairs are replaced; a lone newline stays.
        html = Regex.Replace(html, @"\r\n", " ");
      }
      return html;
    }

    /// <summary>
    /// Encodes string for HTML transmissions.
    /// </summary>
    public string HtmlEncode() {
      return HttpUtility.HtmlEncode(this.Html);
    }
  }
}
