/*
 * Defines tree navigation: parent, previous and next sibling, and first, next, previous and last
 * child.
 */
namespace Syrenor.Controls
{
    public interface IParentChildList
    {
        IParentChildList ParentNode();
        IParentChildList PreviousSibling();
        IParentChildList NextSibling();
        IParentChildList FirstChild();

        IParentChildList NextChild();
        IParentChildList PreviousChild();
        IParentChildList LastChild();
    }
}
