/*
 * Exercises ObbeTec.Controls widgets through their public members and, through TestHome.Field and
 * reflection, their private state. Each fact builds its controls fresh, and the ones that need a
 * handle or a window put the control on a shown Form and call TestHome.Pump between steps.
 */
using System.Windows.Forms;
using ObbeTec.Controls;
using Xunit;

namespace ObbeTec.Tests
{
	public class ControlsTests
	{
		[Fact]
		public void J21_ProgressStatusBarCancelFinishesTheProgressAndANewOneRearmsIt()
		{
			ProgressStatusBar bar = new ProgressStatusBar();
			bar.ProgressPanel = new StatusBarPanel();
			ProgressInfo first = new ProgressInfo(10, 60, 35, false);
			bar.UpdateProgress(first);
			// The first update widens the progress panel to the bar's DefaultWidth.
			Assert.Equal(bar.DefaultWidth, bar.ProgressPanel.Width);

			// With CancelClicked set, the next update marks that ProgressInfo as canceled and
			// finished and shrinks the panel to zero width.
			bar.CancelClicked = true;
			bar.UpdateProgress(first);
			Assert.True(first.Canceled);
			Assert.True(first.Finished);
			Assert.Equal(0, bar.ProgressPanel.Width);

			// Passing a new ProgressInfo clears CancelClicked, so the next run is not canceled
			// straight away.
			bar.UpdateProgress(new ProgressInfo(0, 10, 1, false));
			Assert.False(bar.CancelClicked);

			// On a shown bar, the first run shows the bar and its cancel icon.
			using (Form form = new Form())
			{
				ProgressStatusBar shown = new ProgressStatusBar { ShowPanels = true };
				shown.Panels.Add(new StatusBarPanel());
				shown.ProgressPanel = shown.Panels[0];
				form.Controls.Add(shown);
				form.Show();
				TestHome.Pump();
				shown.UpdateProgress(new ProgressInfo(0, 10, 1, false));
				Assert.True(TestHome.Field<ProgressBar>(shown, "_pbar").Visible);
			}
		}

		/// <summary>
		/// Records whether Refresh ever ran while InvokeRequired was true, which means it was
		/// called from a thread other than the form's.
		/// </summary>
		class WatchedAnimation : AnimatedStatus
		{
			public bool RefreshedOffTheWindowsThread;

			public override void Refresh()
			{
				RefreshedOffTheWindowsThread |= InvokeRequired;
				base.Refresh();
			}
		}

		[Fact]
		public void J21_AnimatedStatusRedrawsOnTheWindowsThreadAndKeepsNoProgramAlive()
		{
			using (Form form = new Form())
			{
				WatchedAnimation status = new WatchedAnimation();
				form.Controls.Add(status);
				form.Show();
				status.StartAnimation();
				// The animation thread must be a background thread, so it cannot keep the process
				// alive after the forms close.
				Assert.True(TestHome.Field<System.Threading.Thread>(status, "animation").IsBackground);
				// Pumping ten times gives the animation repeated chances to redraw, and each
				// redraw must reach Refresh on the form's thread.
				for (int i = 0; i < 10; i++)
					TestHome.Pump();
				status.StopAnimation();
				Assert.False(status.RefreshedOffTheWindowsThread);
			}
		}

		[Fact]
		public void J21_CollapsePanelKeepsTheRequestedHeightUntilExpanded()
		{
			CollapsePanel panel = new CollapsePanel();
			// While collapsed, setting Height leaves the panel at its header height and keeps 300
			// as ExpandedHeight. Expanding restores that height, and it still does after a second
			// collapse.
			panel.Expanded = false;
			int header = panel.Height;
			panel.Height = 300;
			Assert.Equal(header, panel.Height);
			Assert.Equal(300, panel.ExpandedHeight);

			panel.Expanded = true;
			Assert.Equal(300, panel.Height);
			panel.Expanded = false;
			panel.Expanded = true;
			Assert.Equal(300, panel.Height);
		}

		[Fact]
		public void J21_TreeViewRemembersExpandedNodesAndExpandsThemWithItsHandle()
		{
			FHTreeView tree = new FHTreeView();
			TreeNode parent = tree.Nodes.Add("parent");
			parent.Nodes.Add("child");
			// A node added to ExpandedNodes before the handle exists is expanded by CreateControl.
			// Collapsing the node removes it from the list, and expanding it twice adds it only
			// once.
			tree.ExpandedNodes.Add(parent);
			tree.CreateControl();
			Assert.True(parent.IsExpanded);

			parent.Collapse();
			Assert.False(tree.ExpandedNodes.Contains(parent));
			parent.Expand();
			parent.Expand();
			Assert.Equal(1, tree.ExpandedNodes.Count);
		}

		[Fact]
		public void J21_MenuItemIconComesFromItsImageOrItsMenusImageListAndArtIsEmbedded()
		{
			// GetEmbeddedIcon gives the size asked for, and a new AnimatedStatus takes the size of
			// its embedded image.
			Assert.Equal(new System.Drawing.Size(16, 16), FCCommon.GetEmbeddedIcon("Images.cancel.ico", 16, 16).Size);
			Assert.Equal(new System.Drawing.Size(32, 32), FCCommon.GetEmbeddedIcon("Images.cancel.ico", 32, 32).Size);
			Assert.Equal(FCCommon.GetEmbeddedImage("animatedstatus.animatedstatus.png").Size, new AnimatedStatus().Size);

			IconMenuItem indexed = new IconMenuItem("indexed") { IconIndex = 1 };
			System.Drawing.Bitmap own = new System.Drawing.Bitmap(16, 16);
			IconMenuItem withImage = new IconMenuItem(own, "own", null);
			IconContextMenu menu = new IconContextMenu(new[] { indexed, withImage });
			menu.IconImageList = new ImageList();
			menu.IconImageList.Images.Add(new System.Drawing.Bitmap(16, 16));
			menu.IconImageList.Images.Add(new System.Drawing.Bitmap(16, 16));
			// Icon is non-public, so the test reads it by reflection. IconIndex 1 falls within the
			// menu's two-image list and gives an icon, while index 5 is past the list's end and
			// gives null. The item built with its own bitmap returns that same bitmap.
			System.Reflection.PropertyInfo icon = typeof(IconMenuItem).GetProperty("Icon", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
			Assert.NotNull(icon.GetValue(indexed));
			Assert.Same(own, icon.GetValue(withImage));
			indexed.IconIndex = 5;
			Assert.Null(icon.GetValue(indexed));
		}
	}
}
