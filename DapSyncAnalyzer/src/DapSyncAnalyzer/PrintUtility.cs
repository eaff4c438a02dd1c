using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using IPDect.CommonLibrary;

namespace DapSyncAnalyzer
{
    /// <summary>
    /// Prints a tree as it is shown: its expanded nodes with their icons, indented by level, under
    /// a title on every page, on the printer (or into the file) chosen in the print dialog.
    /// </summary>
    public class PrintUtility
    {
        private const int Indent = 20;
        private PrintDocument document;
        private Font font;
        private ImageList images;
        private int nextNode;
        private ArrayList nodes;
        private string title;

        /// <summary>
        /// Create default instance of PrintUtility
        /// </summary>
        public PrintUtility()
        {
            document = new PrintDocument();
            document.BeginPrint += new PrintEventHandler(document_BeginPrint);
            document.PrintPage += new PrintPageEventHandler(document_PrintPage);
        }

        /// <summary>
        /// Print the tree
        /// </summary>
        /// <param name="tree">The tree to print</param>
        /// <param name="title">Heading of each page</param>
        public void PrintTree(TreeView tree, string title)
        {
            Diag.TraceProgramFlow();

            SetTree(tree, title);
            using (PrintDialog dialog = new PrintDialog())
            {
                dialog.Document = document;
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // With no printer installed, the print ends with the reason instead.
                    try
                    {
                        document.Print();
                    }
                    catch (InvalidPrinterException ex)
                    {
                        MsgBox.Show(ex.Message, General.AppError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        private void SetTree(TreeView tree, string title)
        {
            this.title = title;
            font = tree.Font;
            images = tree.ImageList;
            nodes = new ArrayList();
            AddShownNodes(tree.Nodes);
            document.DocumentName = title;
        }

        private void AddShownNodes(TreeNodeCollection treeNodes)
        {
            foreach (TreeNode node in treeNodes)
            {
                nodes.Add(node);
                if (node.IsExpanded)
                {
                    AddShownNodes(node.Nodes);
                }
            }
        }

        private void document_BeginPrint(object sender, PrintEventArgs e)
        {
            nextNode = 0;
        }

        private void document_PrintPage(object sender, PrintPageEventArgs e)
        {
            float lineHeight = Math.Max(font.GetHeight(e.Graphics), 16) + 2;
            float y = e.MarginBounds.Top;

            using (Font titleFont = new Font(font, FontStyle.Bold))
            {
                e.Graphics.DrawString(title, titleFont, Brushes.Black, e.MarginBounds.Left, y);
                y += 2 * lineHeight;
            }

            // As many nodes as the page holds; the rest go on the next page.
            while (nextNode < nodes.Count && y + lineHeight <= e.MarginBounds.Bottom)
            {
                TreeNode node = (TreeNode)nodes[nextNode];
                float x = e.MarginBounds.Left + node.Level * Indent;
                if (images != null && node.ImageIndex >= 0 && node.ImageIndex < images.Images.Count)
                {
                    e.Graphics.DrawImage(images.Images[node.ImageIndex], x, y, 16, 16);
                }
                e.Graphics.DrawString(node.Text, font, Brushes.Black, x + 18, y);
                y += lineHeight;
                nextNode++;
            }
            e.HasMorePages = nextNode < nodes.Count;
        }
    }
}
