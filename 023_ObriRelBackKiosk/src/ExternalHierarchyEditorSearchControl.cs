/*
 * Finds TreeList nodes whose "FullName" display text contains the search string, ignoring case,
 * and moves focus to the match. Forward and backward search share the walker in Search, which
 * takes delegates for the first node, the step into children and the step to the next node.
 * Previous passes delegates that walk the tree in reverse. The text colour shows whether a match
 * was found. TreeList must be assigned before any search runs, because Search reads it without a
 * null check.
 */
using DevExpress.XtraTreeList.Nodes;
using Resto.Framework.Common;
using Resto.UI.Common;

namespace ObriRel.Back.Kiosk {
    internal class ExternalHierarchyEditorSearchControl : RestoSearchControl {
        public DevExpress.XtraTreeList.TreeList TreeList { get; set; }

        protected override void RefreshNavigation()
        {
            base.RefreshNavigation();

            // A blank string leaves navigation as the base class set it, with no search.
            if (SearchString.IsNullOrWhiteSpace())
                return;

            // Passing true lets the focused node count, so focus stays put while it still matches.
            SearchForward(true);
        }

        private void SearchForward(bool acceptCurrent)
        {
            Search(acceptCurrent,
                nodes => nodes.FirstNode,
                node => node.FirstNode,
                node => node.NextNode);
        }

        protected override void Previous()
        {
            base.Previous();

            Search(false,
                nodes => LastInTree(nodes.LastNode),
                PreviousInTree,
                PreviousInTree);
        }

        private static TreeListNode LastInTree(TreeListNode node)
        {
            while (node != null && node.Nodes.Count > 0)
                node = node.LastNode;
            return node;
        }

        private static TreeListNode PreviousInTree(TreeListNode node)
        {
            return node.PrevNode != null ? LastInTree(node.PrevNode) : node.ParentNode;
        }

        private void Search(
            bool acceptCurrent, 
            System.Func<TreeListNodes,TreeListNode> firstNode, 
            System.Func<TreeListNode, TreeListNode> firstChildNode,
            System.Func<TreeListNode, TreeListNode> nextNode)
        {
            // With nothing focused, the walk starts at the first node that the delegate gives.
            TreeListNode startNode = TreeList.FocusedNode ?? firstNode(TreeList.Nodes);
            TreeListNode currentNode = startNode;
            while (currentNode != null)
            {
                if (CheckNode(currentNode, SearchString))
                {
                    if (acceptCurrent)
                    {
                        TreeList.FocusedNode = currentNode;
                        SetTextColor(true);
                        return;
                    }
                    
                    // When acceptCurrent starts false, the first match reached is passed over
                    // once, and every later match is accepted.
                    acceptCurrent = true;
                }

                if (currentNode.Nodes.Count > 0)
                {
                    currentNode = firstChildNode(currentNode);
                }
                else if (nextNode(currentNode) != null)
                {
                    currentNode = nextNode(currentNode);
                }
                else if (currentNode.ParentNode != null)
                {
                    // Climbs until an ancestor has a next node, then moves there. If no ancestor
                    // has one, the walk ends with null.
                    while (currentNode.ParentNode != null && nextNode(currentNode.ParentNode) == null)
                    {
                        currentNode = currentNode.ParentNode;
                    }

                    currentNode = currentNode.ParentNode != null ? nextNode(currentNode.ParentNode) : null;
                }
                else
                {
                    currentNode = null;
                }

                if (currentNode == null)
                {
                    // Wraps around, so the search continues past the end back to the start.
                    currentNode = firstNode(TreeList.Nodes); 
                }

                // Coming back to the start node means a full cycle found no match to accept.
                if (currentNode == startNode)
                {
                    SetTextColor(false);
                    return;
                }
            }
        }

        private static bool CheckNode(TreeListNode currentNode, string searchString)
        {
            // Both strings are lower-cased with the current culture before the substring test.
            return currentNode.GetDisplayText("FullName").ToLower().Contains(searchString.ToLower());
        }

        protected override void Next()
        {
            base.Next();

            SearchForward(false);
        }
    }
}
