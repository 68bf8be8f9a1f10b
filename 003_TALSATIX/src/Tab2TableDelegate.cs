/*
 * Draws each row of the Node outline as a checkbox, an icon and a name, and keeps checkbox states
 * consistent across the tree. Node.State uses 1 for unchecked, 2 for checked and 3 for mixed,
 * matching GetNodeObjState and GetCheckboxState. Clicking a checkbox toggles its node's state,
 * copies that state down to every descendant through ShowAllNodes, and reloads the outline so
 * every cell is rebuilt from Node.State. ShowAllParent and CheckChildCheckBoxState walk upward to
 * give ancestors a uniform or mixed state, and SelectParentBatchMode climbs to the node whose name
 * equals its user email.
 */
using System;
using CoreGraphics;
using Foundation;
using AppKit;
using System.IO;

namespace MacMBoxExport
{
	public class Tab2TableDelegate : NSOutlineViewDelegate
	{
		public Tab2TableDelegate() { }
		public Tab2TableDelegate(Tab2TableDataSource datasource)
		{
		}

		/// <summary>
		/// Recomputes node and then each ancestor, stopping when Parent is null. A node whose
		/// children all equal state takes state; otherwise it becomes 3 (mixed). A node without
		/// children simply takes state. Example: a parent whose children are 2, 2, 1, with state 2,
		/// becomes 3.
		/// </summary>
		public void ShowAllParent(Node node, int state)
		{
			try
			{
				if(node == null)
				{
					return;
				}
				if (node != null) 
				{ 
					if (CheckChildCheckBoxState(node, state) == 0)
					{
						node.State = state;
					}
					else 
					{ 
						node.State = 3;
					}
					// If no child of a root differs from 1, the root becomes 1, even when the rule
					// above set it to 3. Example: children 1, 1 with state 2 give 3 first, then 1.
					if (node.Parent == null && node.HasChildren == true)
					{
						int selCount = 0;
						foreach (Node node1 in node.leaf)
						{
							if (node1.State != 1)
							{
								selCount++;
							}
						}
						if (selCount == 0) 
						{
							node.State = 1;
						}
					}
				ShowAllParent(node.Parent, state);
				}
			}
			catch (Exception ex)
			{
				string newm = string.Format("{0} exception caught", ex);
				LogDll.WriteErrorLog(" " + newm + " in T2TD.ShowAllParent");
			}
		}
		/// <summary>
		/// Returns 1 as soon as any child in node.leaf differs from state, and 0 otherwise,
		/// including when the node has no children.
		/// </summary>
		public int CheckChildCheckBoxState(Node node, int state)
		{
			try
			{
				int State = state;
				int diff = 0;
				if (node.HasChildren == true)
				{
					foreach (Node node1 in node.leaf)
					{
						if (State != node1.State)
						{
							diff = 1;
							break;
						}
					}
				}
				return diff;
			}
			catch (Exception ex)
			{
				string newm = string.Format("{0} exception caught", ex);
				LogDll.WriteErrorLog(" " + newm + " in T2TD.CheckChildCheckBoxState");
				return 0;
			}
		}

		/// <summary>
		/// Depth-first, this sets every descendant of node to state, but not node itself.
		/// </summary>
		public void ShowAllNodes(Node node, int state)
		{
			try
			{
				if (node.HasChildren == true)
				{
					foreach (Node node1 in node.leaf)
					{
						node1.State = state;
						ShowAllNodes(node1, state);
					}
				}
			}
			catch (Exception ex)
			{
				string newm = string.Format("{0} exception caught", ex);
				LogDll.WriteErrorLog(" " + newm + " in T2TD.ShowAllNodes");
			}
		}

		/// <summary>
		/// Expects the node itself or one of its ancestors to have Name equal to UserEmail; that
		/// node is set to 2.
		/// </summary>
		public void SelectParentBatchMode(Node node)
		{
			if (node.Name == node.UserEmail)
			{
				node.State = 2;
			}
			else
			{
				SelectParentBatchMode(node.Parent);
			}
		}

		public override NSView GetView(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
		{
			try
			{
				// A new cell view is built on every call rather than reused. item is expected to
				// be a Node.
				var NodeObj = (Node)item;

				var view = new NSTableCellView();

				// Add NSText Label
				view.TextField = new NSTextField(new CGRect(42, 0, 800, 16));
				view.AddSubview(view.TextField);
				view.TextField.BackgroundColor = NSColor.Clear;
				view.TextField.Bordered = false;
				view.TextField.Editable = false;
				view.TextField.Selectable = false;
				view.TextField.StringValue = NodeObj.Name;
				view.TextField.ToolTip = NodeObj.Name;

				// Add NSButton
				NSButton checkbox = new NSButton(new CGRect(5, 0, 16, 16));
				view.AddSubview(checkbox);
				checkbox.SetButtonType(NSButtonType.Switch);
				checkbox.AllowsMixedState = true;
				// The checkbox mirrors the stored Node.State, so after ReloadData every cell
				// reflects the tree.
				checkbox.State = GetNodeObjState(NodeObj);

				try
				{
					// The handler captures NodeObj, so it updates the Node this cell was built
					// for. The root and non-root branches give the same result: 1 becomes 2, and 2
					// or any other value, including mixed 3, becomes 1. When batch_mode is 1,
					// checking a node also marks its user node through SelectParentBatchMode.
					checkbox.Activated += (sender, e) =>
					{
						var cb = (NSButton)sender;
						if (NodeObj.Parent == null)
						{
							if (NodeObj.State == 1)
							{
								NodeObj.State = 2;
								if(ConstantsDll.batch_mode == 1)
								{
									SelectParentBatchMode(NodeObj);
								}
							}
							else if (NodeObj.State == 2)
							{
								NodeObj.State = 1;
							}
							else
							{
								NodeObj.State = 1;
							}
						}
						else
						{
							if (NodeObj.State == 1)
							{
								NodeObj.State = 2;
								if (ConstantsDll.batch_mode == 1)
								{
									SelectParentBatchMode(NodeObj);
								}
							}
							else if (NodeObj.State == 2)
							{
								if (NodeObj.HasChildren == true)
								{
									NodeObj.State = 1;
								}
								else
								{
									NodeObj.State = 1;
								}
							}
							else
							{
								NodeObj.State = 1;
							}
						}
						// Pushes the new state down to all descendants; ancestors are not
						// recomputed here.
						ShowAllNodes(NodeObj, NodeObj.State);
						outlineView.ReloadData();
					};
				}
				catch (Exception ex)
				{
					string newm = string.Format("{0} exception caught", ex);
					LogDll.WriteErrorLog(" " + newm + " in T2TD.GetView1");
				}

				view.ImageView = new NSImageView(new CGRect(22, 0, 16, 16));
				view.AddSubview(view.ImageView);
				// The icon starts as the folder image and is replaced by the first matching name
				// keyword, compared case-insensitively after trimming. Later checks win over
				// earlier ones: Fid 99 gives user.png, Fid 999 gives admin.png, and BatchModeUser
				// 1 gives user.png over both. Example: "Inbox" with Fid 99 shows user.png.
				string newCategory = "Folder.png";
				string columnID = tableColumn.Title;
				// Icons are set only for these two column titles; in other columns the image view
				// stays empty.
				if(columnID == "Email Folders" || columnID == "Email Users")
				{
					if (NodeObj.Name.ToLower().Trim().Contains("address book") || NodeObj.Name.ToLower().Trim().Contains("contacts") || NodeObj.Name.ToLower().Trim().Contains("blacklist") || NodeObj.Name.ToLower().Trim().Contains("whitelist") || NodeObj.Name.ToLower().Trim().Contains("kontakte") || NodeObj.Name.ToLower().Trim().Contains("adressbuch"))
					{
						newCategory = "Contact.png";
					}
					else if (NodeObj.Name.ToLower().Trim().Contains("calendar") || NodeObj.Name.ToLower().Trim().Contains("kalender"))
					{
						newCategory = "Calender.png";
					}
					else if (NodeObj.Name.ToLower().Trim().Contains("deleted items"))
					{
						newCategory = "Deleted.png";
					}
					else if (NodeObj.Name.ToLower().Trim().Contains("drafts"))
					{
						newCategory = "Draft.png";
					}
					else if (NodeObj.Name.ToLower().Trim().Contains("inbox"))
					{
						newCategory = "Inbox.png";
					}
					else if (NodeObj.Name.ToLower().Trim().Contains("sent items"))
					{
						newCategory = "Sent.png";
					}
					else if (NodeObj.Name.ToLower().Trim().Contains("notes"))
					{
						newCategory = "Notes.png";
					}
					else if (NodeObj.Name.ToLower().Trim().Contains("tasks"))
					{
						newCategory = "Task.png";
					}
					if (NodeObj.Fid == 99)
					{
						newCategory = "user.png";
					}
					if (NodeObj.Fid == 999)
					{
						newCategory = "admin.png";
					}
					if (NodeObj.BatchModeUser == 1)
					{
						newCategory = "user.png";
					}
					view.ImageView.Image = NSImage.ImageNamed(newCategory);
					view.TextField.StringValue = NodeObj.Name;
				}
				return view;
			}
			catch (Exception ex)
			{
				string newm = string.Format("{0} exception caught", ex);
				LogDll.WriteErrorLog(" " + newm + " in T2TD.GetView2");
				return new NSOutlineView();
			}
		}
		/// <summary>
		/// Maps an NSButton state to the Node.State codes, the reverse of GetNodeObjState.
		/// </summary>
		int GetCheckboxState(NSButton checkbox)
		{
			try
			{
				switch (checkbox.State)
				{
					case NSCellStateValue.Mixed:
						return 3;
					case NSCellStateValue.Off:
						return 1;
					case NSCellStateValue.On:
						return 2;
					default:
						return 1;
				}
			}
			catch (Exception ex)
			{
				string newm = string.Format("{0} exception caught", ex);
				LogDll.WriteErrorLog(" " + newm + " in T2TD.GetCheckboxState");
				return 1;
			}

		}

		/// <summary>
		/// Any unknown state value is shown as unchecked.
		/// </summary>
		NSCellStateValue GetNodeObjState(Node NodeObj)
		{
			try
			{
				switch (NodeObj.State)
				{
					case 2:
						return NSCellStateValue.On;
					case 1:
						return NSCellStateValue.Off;
					case 3:
						return NSCellStateValue.Mixed;
					default:
						return NSCellStateValue.Off;
				}
			}
			catch (Exception ex)
			{
				string newm = string.Format("{0} exception caught", ex);
				LogDll.WriteErrorLog(" " + newm + " in T2TD.GetNodeObjState");
				return NSCellStateValue.Off;
			}

		}

		/// <summary>
		/// Appends strMessage as one line to DirInfo.txt on the user's Desktop, opening and closing
		/// the file on every call. Returns false if any step throws.
		/// </summary>
		public bool WriteLog(string strMessage)
		{
			try
			{
				FileStream objFilestream = new FileStream(string.Format("{0}{1}", Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop), @"/DirInfo.txt"), FileMode.Append, FileAccess.Write);
				StreamWriter objStreamWriter = new StreamWriter((Stream)objFilestream);
				objStreamWriter.WriteLine(strMessage);
				objStreamWriter.Close();
				objFilestream.Close();

				return true;
			}
			catch (Exception ex)
			{
				return false;
			}
		}
	}

}
