// Stand-in for the host's help formatter (Grasshopper.GUI.HTML): builds the HTML help page of an object.
using System.Collections.Generic;
using System.Net;
using System.Text;
using Grasshopper.Kernel;

namespace Grasshopper.GUI.HTML
{
  /// <summary>Colours of a remark box (the values the plug-ins name).</summary>
  public enum GH_HtmlFormatterPalette { Default, Black, Gray, White, Red, Green, Blue, Yellow, Cyan, Magenta, Pink, EM, InfoPrefix }

  public class GH_HtmlFormatter
  {
    readonly List<string> remarks = new List<string>();
    public GH_HtmlFormatter(IGH_InstanceDescription description)
    {
      Title = description?.Name;
      Description = description?.Description;
    }
    public string Title { get; set; }
    public string Description { get; set; }
    public string ContactURI { get; set; }
    public void AddRemark(string remark) => AddRemark(remark, GH_HtmlFormatterPalette.Default, GH_HtmlFormatterPalette.Default);
    public void AddRemark(string remark, GH_HtmlFormatterPalette background, GH_HtmlFormatterPalette border) =>
      remarks.Add($"<div class=\"{background.ToString().ToLowerInvariant()} {border.ToString().ToLowerInvariant()}\">{WebUtility.HtmlEncode(remark)}</div>");
    public string HtmlFormat()
    {
      var html = new StringBuilder("<html><body>");
      html.Append("<h1>").Append(WebUtility.HtmlEncode(Title)).Append("</h1>");
      html.Append("<p>").Append(WebUtility.HtmlEncode(Description)).Append("</p>");
      foreach (var r in remarks) html.Append(r);
      if (!string.IsNullOrEmpty(ContactURI)) html.Append("<p>").Append(WebUtility.HtmlEncode(ContactURI)).Append("</p>");
      return html.Append("</body></html>").ToString();
    }
  }
}

