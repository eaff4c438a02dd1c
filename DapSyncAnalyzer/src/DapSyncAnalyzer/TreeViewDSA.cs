/*
 * Shows a cluster of DAPs as a hierarchy in a Windows Forms tree view, tagging each node with its
 * DAP's RPN. DrawCluster clears the view and puts the level-0 DAPs under a "Building" root. It
 * then walks the levels upward, hanging each DAP under the node of its local master, or under a
 * fallback node when the levels disagree. Outside sync and compare modes it also writes warnings
 * to the DAPs and to cluster.Info. UpdateTree remembers the selection, redraws and reselects it,
 * while RpnToNode and the search list flatten the drawn tree depth-first from RootNode.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Text;
using DapSyncTree;
using IPDect.CommonLibrary;

namespace DapSyncAnalyzer
{
	public class TreeViewDSA : TreeView
	{
		public TreeNode RootNode;
		private ArrayList NodeSearchList;
		private enum Icons
		{
			Empty = 0,
			Warning = 1,
			Cross = 2,
			Sees = 3,
			Synchronizes = 4,
			SeesAndSynchronizes = 5,
			Plus = 6,
			Minus = 7,
			Equal = 8
		}

		/// <summary>
		/// Sizes the RPN-indexed node array, so every RPN must be below it. DAPs at this level or
		/// higher are not drawn, and a local master whose Level equals it is treated as having a
		/// one-level gap.
		/// </summary>
		private static int NumberOfDaps		= 1023;

		public TreeViewDSA() : base()
		{
		}

		public static int NodeToRPN(TreeNode tn)
		{
			// Gives -1 for the root, because DrawCluster tags it that way, and 0 for a missing
			// node or tag.
			return (tn==null||tn.Tag==null?0:(int)tn.Tag);
		}

		public void DrawCluster(Cluster cluster, bool syncMode, bool compareMode)
		{
			// Holds the drawn node for each RPN, with slot 0 holding the root, so a child can find
			// its local master's node in one lookup.
			TreeNode[] ta		= new TreeNode[NumberOfDaps];
			ArrayList daps		= new ArrayList();
			string str			= string.Empty;
			string infoStr		= string.Empty;
			Icons infoIcon		= Icons.Empty;		
			TreeNode tnLM;				//tmp variable
			int itrClusterMaster		= 0;
			int itrNode					= 0;
			int itrLevel_f				= 0;	//the level currently being drawn
			int numberOfReportedLevels	= 0;
			int levelOffset				= 1;
			string warning				= string.Empty;

			try
			{	
				// clear the nid/uid needs to prefix the info
				cluster.Info = new StringBuilder();

				// need at least 1 dap
				if (cluster.DapArray.Count == 0)
					throw new System.MissingFieldException("There are no DAPs to draw");

				// wipeout the tree, keep the root
				this.BeginUpdate();
				this.Nodes.Clear();
				NodeSearchList = null;
				TreeNode tnRoot = this.Nodes.Add("Building");
				ta[0] = tnRoot;
				RootNode = ta[0];
				// The -1 tag keeps the root apart from DAP nodes, and UpdateTree's rpn > 0 check
				// skips it.
				ta[0].Tag = (int)(-1);

				// only test for problems in drawmode
				if (!compareMode && !syncMode)
					cluster.RadiosWithProblems();

				//  work with only the daps we want to draw, setup daps based on level
				foreach(Dap dap in cluster.DapArray)
				{	if (dap.Level < NumberOfDaps)
						daps.Add(dap);
				}

				// first of all find all Level 0 Daps (the cluster masters)
				foreach(Dap dap in daps)
				{	if (dap.Level == 0)
					{
						str = String.Format("RPN: {0:x}", dap.RPN);
						ta[dap.RPN] = addAddNodeToRPN(dap, ta[0], str);
						cluster.Info.AppendFormat("  Cluster Master:  {0:x}\r\n", dap.RPN);
						itrClusterMaster++;
						itrNode++;
					}
				}

				// start the walk, we built a tree, just by walking the array
				itrLevel_f++;
				// The highest level to walk is raised during the loop whenever a deeper DAP turns
				// up. For levels 0, 1 and 3, the pass for level 1 raises it to 3, pass 2 finds
				// nothing, and pass 3 draws the last DAP.
				if (daps.Count > 1)
					numberOfReportedLevels++;

				// if we didnt set the root, theres a problem
				if (ta[0].Nodes.Count == 0) 
					throw new System.MissingFieldException("No root node found!");

				while(itrLevel_f <= numberOfReportedLevels)
				{
					foreach(Dap dap in daps)
					{	
						if (dap.Level == itrLevel_f)
						{	
							// The expected gap to the local master is one level. For a DAP at
							// level 3 whose master is at level 1, the offset is 2 and the message
							// reads "1 levels lower".
							if (cluster.DapArray[dap.LocalMaster].Level != NumberOfDaps)
								levelOffset = dap.Level - cluster.DapArray[dap.LocalMaster].Level;
							else
								levelOffset = 1;

							if (levelOffset != 1)
							{
								if (levelOffset > 1)
								{
									infoStr = String.Format("Local Master is {0} levels lower than expected\r\n", levelOffset-1);
									infoIcon = Icons.Warning; 
									tnLM = (ta[dap.LocalMaster] != null ? ta[dap.LocalMaster]: ta[0]); 
								}
								// if the level offset is the same 
								else if (levelOffset == 0)
								{
									infoStr = String.Format("Local Master is at the same level as this DAP\r\n", levelOffset-1);
									infoIcon = Icons.Warning; 
									// For a master at the same level, the DAP goes under that
									// master's own local master if it is drawn, then under the
									// master itself, and otherwise under the root.
									if (ta[cluster.DapArray[dap.LocalMaster].LocalMaster] != null)
										tnLM = ta[cluster.DapArray[dap.LocalMaster].LocalMaster];
									else if (ta[dap.LocalMaster] != null)
										tnLM = ta[dap.LocalMaster];
									else
										tnLM = ta[0];
								}
								else
								{	
									infoStr = String.Format("Local Master is {0} levels higher than expected\r\n", (1 - levelOffset));
									infoIcon = Icons.Warning; 
									// A master deeper than the DAP has not been drawn yet in this
									// level order, so the root is used.
									tnLM = ta[0];
								}
							}
							else if (ta[dap.LocalMaster] == null)
							{	
								warning = String.Format("  Uninitialized DAP:\t{0:x}\r\n", dap.LocalMaster);
								infoStr = String.Format("Local Master " + "{0:x}" + " does not exist\r\n", dap.LocalMaster);
								infoIcon = Icons.Warning; 
								tnLM = ta[0];		//default pass root to addNode
							}
							else if (ta[dap.LocalMaster] != null)		//add it to the tree
								tnLM = ta[dap.LocalMaster];
							else
							{	
								infoStr = "Error! Trying to add to nonexistent node";
								infoIcon = Icons.Warning;
								tnLM = ta[0];
							}

							// Warnings and icons are only recorded in draw mode, the same mode in
							// which RadiosWithProblems runs.
							if (!syncMode && !compareMode)
							{
								if (infoIcon != Icons.Empty)
									dap.Icon = (int)infoIcon;
								if (infoStr.Length != 0)
									dap.AddInfoString("\r\n" + infoStr);
								if (warning.Length != 0)
									cluster.Info.Append(warning);
							}

							str = String.Format("RPN: {0:x}", dap.RPN);
							ta[dap.RPN] = addAddNodeToRPN(dap, tnLM, str);
							// These are reset after each DAP so that one DAP's warning does not
							// carry over to the next.
							infoIcon = Icons.Empty;
							infoStr = string.Empty;
							warning = string.Empty;
							itrNode++;
						}
						else if (dap.Level > numberOfReportedLevels)
						{
							if (dap.Level > itrLevel_f)
								numberOfReportedLevels = dap.Level;
						}
					}
					itrLevel_f++;
				}		// end while 

				// One is added to the level count so that level 0 is included.
				str = String.Format("Building Information:\r\n  Number of clusters: {0}\r\n  Number of nodes: {1}\r\n  Number of levels: {2}\r\n", itrClusterMaster, itrNode, numberOfReportedLevels+1);
				cluster.Info.Insert(0, str);

				ExpandAll();
				this.EndUpdate();
				// Selects the first cluster master.
				this.SelectedNode = ta[0].FirstNode;
			}
			catch (System.Exception e)
			{	this.EndUpdate();
				Diag.Trace(Diag.TraceLevels.Exception, e);
				throw e;
			}
		}

		public ArrayList GetNodeSearchList()
		{	this.AddNodesToSearchList(RootNode);
			return NodeSearchList;
		}

		public TreeNode RpnToNode(int rpn)
		{	ArrayList nodeArray = new ArrayList();
			AddNodesToList(RootNode, nodeArray);
			foreach(TreeNode node in nodeArray)
			{	if ((int)node.Tag == rpn)
					return node;
			}
			return null;
		}

		public void SelectNode(int rpn)
		{	TreeNode tn = RpnToNode(rpn);
			if (tn != null)
				this.SelectedNode = tn;
			return;			
		}
	
		public void SelectNode(Dap dap)
		{	SelectNode(dap.RPN);	
		}

		public void UpdateTree(Cluster cluster, bool rebuild, bool syncMode, bool compareMode)
		{	if (cluster != null)
			{
				// The selected RPN is read before Clear removes the nodes it comes from.
				int rpn = NodeToRPN(this.SelectedNode);
				this.Nodes.Clear();
				if (!compareMode)
					cluster.ClearDAPArray(false);
				if (syncMode)
				{	
					if (rpn > 0 && rpn < NumberOfDaps)
						cluster.ColorTree(rpn);
				}
				try
				{	if (rebuild)
						cluster.BuildNewCluster(rpn);
					this.DrawCluster(cluster, syncMode, compareMode);
				}
				catch (System.MissingFieldException e)
				{	throw e;
				}
				
				// Searches the rebuilt tree, since the old nodes were discarded.
				if (!compareMode && RpnToNode(rpn) != null)
					this.SelectedNode = RpnToNode(rpn);
			}
		}

		private static TreeNode addAddNodeToRPN(Dap DAP, TreeNode Root, string s)
		{	
			TreeNode node		= Root.Nodes.Add(s);
			// The DAP's Icon value is used as an image index, matching the Icons enum order.
			node.ImageIndex            = DAP.Icon;
			node.SelectedImageIndex    = DAP.Icon;
			node.Tag				= DAP.RPN;
			return node;
		}

		private static void AddNodesToList(TreeNode tn, ArrayList tnArray)
		{
			if (tn != null)
			{	tnArray.Add(tn);  
				foreach(TreeNode tn2 in tn.Nodes)
					AddNodesToList(tn2, tnArray);
			}
		}

		private void AddNodesToSearchList(TreeNode tn)
		{
			// The list is built once for each drawn tree and then reused.
			if (NodeSearchList == null || NodeSearchList.Count == 0)
			{	NodeSearchList = new ArrayList();
				AddNodesToList(tn, NodeSearchList);
			}
		}
	}
}
