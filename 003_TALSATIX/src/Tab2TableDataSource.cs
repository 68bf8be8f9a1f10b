/*
 * Feeds an outline view from a tree of Node objects whose single root is tdsNode. AppKit asks with
 * a null item for the top level, which is answered as one row holding the root. For any other item
 * the answer comes from that Node's child list, HasChildren flag and Name. Each callback logs
 * exceptions through LogDll and returns a fallback value rather than letting the exception reach
 * AppKit.
 */
using System;
using CoreGraphics;
using Foundation;
using AppKit;

namespace MacMBoxExport
{
	public class Tab2TableDataSource : NSOutlineViewDataSource
	{
		protected Node tdsNode;

		public Tab2TableDataSource() { }

		public Tab2TableDataSource(Node tmpNode)
		{
			tdsNode = tmpNode;
		}

		public override nint GetChildrenCount(NSOutlineView outlineView, NSObject item)
		{
			try
			{
				if (item == null)
				{
					// The top level always has exactly one row: the root node.
					return 1;
				}

				var nodeOb = item as Node;
				if (nodeOb != null)
				{
					return nodeOb.NodeList.Count;
				}
				// Items that are not Node objects report no children.
				return 0;
			}
			catch (Exception ex)
			{
				string newm = string.Format("{0} exception caught", ex);
				LogDll.WriteErrorLog(" " + newm + " in T2TDS.GetChildrenCount");
				return 0;
			}
		}

		public override bool ItemExpandable(NSOutlineView outlineView, NSObject item)
		{
			try
			{
				if (item == null)
				{
					return (bool)tdsNode.HasChildren;
				}
				else
				{
					var nodeOb = item as Node;
					if (nodeOb != null)
					{
						return (bool)nodeOb.HasChildren;
					}

					return false;
				}
			}
			catch (Exception ex)
			{
				string newm = string.Format("{0} exception caught", ex);
				LogDll.WriteErrorLog(" " + newm + " in T2TDS.ItemExpandable");
				return false;
			}
		}

		public override NSObject GetObjectValue(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
		{

			try
			{
				if (item == null)
				{
					return (NSString)tdsNode.Name;
				}
				else
				{
					var nodeOb = item as Node;
					if (nodeOb != null)
					{
						return (NSObject)(NSString)nodeOb.Name;
					}

					return new NSString();
				}
			}
			catch (Exception ex)
			{
				string newm = string.Format("{0} exception caught", ex);
				LogDll.WriteErrorLog(" " + newm + " in T2TDS.GetObjectValue");
				// On error the root's name is shown instead.
				return (NSString)tdsNode.Name;
			}
		}

		public override NSObject GetChild(NSOutlineView outlineView, nint childIndex, NSObject item)
		{
			try
			{
				if (item == null)
				{
					return tdsNode;
				}
				else
				{
					var nodeOb = item as Node;
					// childIndex is expected to lie within the node's NodeList; if the lookup
					// throws, the catch below returns the root.
					return nodeOb.NodeList[(int)childIndex];
				}
			}
			catch (Exception ex)
			{
				string newm = string.Format("{0} exception caught", ex);
				LogDll.WriteErrorLog(" " + newm + " in T2TDS.GetChild");
				return tdsNode;
			}
		}
		
	}
}
