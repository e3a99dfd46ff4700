// Stand-in of Microsoft.mshtml, which no registry here serves: the plain interfaces of the HTML
// document that the player reads.
using System.Collections;

namespace mshtml
{
    public interface IHTMLElement
    {
        object getAttribute(string strAttributeName, int lFlags);

        void setAttribute(string strAttributeName, object AttributeValue, int lFlags);
    }

    public interface HTMLDocument
    {
        IEnumerable links { get; }
    }
}
