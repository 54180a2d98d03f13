// STAND-IN: interop declarations for the COM library Microsoft XML 3.0 (MSXML2), which no
// package serves. Only the members that this library calls are declared. It lets the library
// build where the real interop assembly is missing; it is not the real COM interface layout, so
// COM callers need the real interop. There is no COM under Mono: never call a *_COM method there.
namespace MSXML2
{
    public interface IXMLDOMNode
    {
        string text { get; set; }

        IXMLDOMNode appendChild(IXMLDOMNode newChild);
    }

    public interface IXMLDOMNodeList
    {
        IXMLDOMNode this[int index] { get; }
    }

    public interface IXMLDOMElement : IXMLDOMNode
    {
        void setAttribute(string name, object value);
    }

    public interface IXMLDOMText : IXMLDOMNode
    {
    }

    public interface IXMLDOMProcessingInstruction : IXMLDOMNode
    {
    }

    public interface DOMDocument30 : IXMLDOMNode
    {
        string xml { get; }

        bool loadXML(string bstrXML);

        IXMLDOMNodeList getElementsByTagName(string tagName);

        IXMLDOMElement createElement(string tagName);

        IXMLDOMText createTextNode(string data);

        IXMLDOMProcessingInstruction createProcessingInstruction(string target, string data);
    }
}
