using System.Text;
using System.Security.Cryptography;

namespace PrineVia.Xml
{
    /// <summary>
    /// Specifies the comment element's position relative to the top-level document element.
    /// This is used by the Canonicalization algorithms.
    /// </summary>
    public enum DocPosition : int
    {
        /// <summary>
        /// Before the document element.
        /// </summary>
        BeforeRootElement = 0,

        /// <summary>
        /// Within the document element.
        /// </summary>
        InRootElement = 1,

        /// <summary>
        /// After the document element.
        /// </summary>
        AfterRootElement = 2
    }

    /// <summary>
    /// Provides both write and hash functionality for Canonicalization.
    /// </summary>
    /// <remarks>
    /// This interface is internal because it does not need to be public for our consumer's
    /// needs and its presence as a public interface, while encourage extensions to Canonicalization,
    /// would not be of significant value to extenders. If any of the restrictions on canonicalization
    /// (outlined in the docs) are violated (such as private use of nodes in the inherit set), the
    /// interface itself would not aid in ensuring a correct canonicalization.
    /// </remarks>
    interface ICanonicalizableNode
    {
        /// <summary>
        /// Dumps a representation of the node and its children to the StringBuilder.
        /// </summary>
        /// <param name="strBuilder">StringBuilder to which to write.</param>
        /// <param name="docPos">The <see cref="DocPosition"/> indicator (when canonicalizing
        /// an XmlDocument, use BeforeDocumentElement, InDocumentElement, or AfterDocumentElement;
        /// when canonicalizing an XmlElement use InDocumentElement).</param>
        /// <param name="anc">The AncestralNamespaceContextManager.</param>
        void Write(StringBuilder strBuilder, DocPosition docPos, AncestralNamespaceContextManager anc);

        /// <summary>
        /// Hashes a representation of the node and its children.
        /// </summary>
        /// <param name="hash">The hash algorithm to which to append.</param>
        /// <param name="docPos">The DocPosition indicator (when canonicalizing
        /// an XmlDocument, use BeforeDocumentElement, InDocumentElement, or AfterDocumentElement;
        /// when canonicalizing an XmlElement use InDocumentElement).</param>
        /// <param name="anc">The AncestralNamespaceContextManager.</param>
        void WriteHash(HashAlgorithm hash, DocPosition docPos, AncestralNamespaceContextManager anc);

        /// <summary>
        /// Every implementer must carry this settable flag. Write and WriteHash take the same
        /// position and namespace context, so the text form and the hashed form are produced from
        /// the same inputs.
        /// </summary>
        bool IsInNodeSet { get; set; }
    }

    internal enum ReferenceTargetType : int
    {
        /// <summary>
        /// UriReference is 0, so an unset target type is read as a URI reference. The int values
        /// must stay as they are wherever they are stored or exchanged.
        /// </summary>
        UriReference = 0,
        Stream = 1,
        XmlElement = 2
    }
}
