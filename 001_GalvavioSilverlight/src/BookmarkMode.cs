/*
 * Shows the document's bookmark tree in a side panel, and moves the one-page or all-pages view to
 * a bookmark's page and point when one is clicked. Open builds a TreeView from the PageBuilder's
 * bookmark root into the given StackPanel and reveals the panel's containers. Close hides them and
 * discards the tree. m_isOpen turns a repeated Open or Close into a no-op. The owning Page is
 * found by walking up from the StackPanel, so the panel must sit inside a Page before Open is
 * called or a bookmark is clicked.
 */
using System.Windows.Controls;

namespace Galvavio.Silverlight {
  public class BookmarkMode {
    private PageBuilder m_pageBuilder;
    private StackPanel m_stackFrame;
    /// <summary>
    /// Set only after the tree is built, so while it is true m_treeView is not null and Close can
    /// clear it.
    /// </summary>
    private bool m_isOpen;

    private TreeView m_treeView;

    public BookmarkMode(PageBuilder pageBuilder, StackPanel stackFrame) {
      m_stackFrame = stackFrame;
      m_pageBuilder = pageBuilder;

      m_stackFrame.Background = null;
    }

    public void Open() {
      if(m_isOpen)
        return;
      
      // With no bookmark root there is nothing to show, so the panel stays hidden and closed.
      if (m_pageBuilder.Bookmark == null)
        return;

      m_stackFrame.Visibility = System.Windows.Visibility.Visible;
      this.Page.bookmarkScrollViewer.Visibility = System.Windows.Visibility.Visible;
      this.Page.bookmarkGrid.Visibility = System.Windows.Visibility.Visible;
      this.Page.bookmarkBorder.Visibility = System.Windows.Visibility.Visible;


      CreateVisualMode();

      m_isOpen = true;
    }
    public void Close() {
      if(!m_isOpen)
        return;

      m_stackFrame.Visibility = System.Windows.Visibility.Collapsed;
      this.Page.bookmarkScrollViewer.Visibility = System.Windows.Visibility.Collapsed;
      this.Page.bookmarkGrid.Visibility = System.Windows.Visibility.Collapsed;
      this.Page.bookmarkBorder.Visibility = System.Windows.Visibility.Collapsed;

      m_stackFrame.Children.Clear();

      m_treeView.Items.Clear();

      m_isOpen = false;
    }

    private void CreateVisualMode() {
      m_treeView = new TreeView();
      m_treeView.Background = null;
      m_treeView.BorderThickness = new System.Windows.Thickness(0);
      m_treeView.BorderBrush = null;

      // The root node itself gets no item; its children become the top-level entries.
      foreach(BookmarkNode currentBM in m_pageBuilder.Bookmark.Children) {
        m_treeView.Items.Add(BuildeTreeVisual(currentBM));
      }

      m_stackFrame.Children.Add(m_treeView);
    }
    /// <summary>
    /// Recursively mirrors one node and its whole subtree as expanded TreeViewItems, hooking the
    /// hover and click handlers on each item.
    /// </summary>
    private object BuildeTreeVisual(BookmarkNode bookmarkNode) {
      TreeViewItem item = new TreeViewItem();
      item.IsExpanded = true;
      // Both the item and the header text use one handler, which reads the node from the
      // sender's Tag.
      item.Tag = bookmarkNode;
      item.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(bookmarkText_MouseLeftButtonDown);

      TextBlock tb = new TextBlock();
      tb.Text = bookmarkNode.Text;

      tb.Tag = bookmarkNode;

      tb.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(bookmarkText_MouseLeftButtonDown);
      item.Header = tb;

      item.MouseEnter += new System.Windows.Input.MouseEventHandler(item_MouseEnter);
      item.MouseLeave += new System.Windows.Input.MouseEventHandler(item_MouseLeave);
      item.MouseMove += new System.Windows.Input.MouseEventHandler(item_MouseMove);

      foreach(BookmarkNode childBM in bookmarkNode.Children) {
        item.Items.Add(BuildeTreeVisual(childBM));
      }

      return item;
    }

    /// <summary>
    /// Book and grid modes ignore bookmark clicks. A click on an item itself is marked handled, so
    /// the parent items it bubbles through next do not move to their own bookmarks; a click on the
    /// header text is left to the item's own handling (focus, expand on a double click).
    /// </summary>
    private void bookmarkText_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
      if(this.Page.bookMode.IsOpen || this.Page.gridMode.IsOpen)
        return;

      BookmarkNode bmNode = (BookmarkNode)((System.Windows.FrameworkElement)sender).Tag;
      e.Handled = sender is TreeViewItem;

      // The page change comes first, then the scroll to the node's destination point.
      if(this.Page.onePageMode.IsOpen) {
        this.Page.onePageMode.GoToPage(bmNode.PageIdx);
        this.Page.onePageMode.ScrollToXY(bmNode.DestinationX, bmNode.DestiantionY); 
      }
      else if(this.Page.allPagesMode.IsOpen) {
        this.Page.allPagesMode.GoDirectlyToPage(bmNode.PageIdx);
        this.Page.allPagesMode.ScrollToXY(bmNode.DestinationX, bmNode.DestiantionY);
      }
    }
    /// <summary>
    /// Clears the selection when the pointer leaves, so an item does not stay highlighted.
    /// </summary>
    private void item_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
      ((TreeViewItem)sender).IsSelected = false;
    }
    private void item_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e) {
    }
    private void item_MouseMove(object sender, System.Windows.Input.MouseEventArgs e) {
    }

    /// <summary>
    /// Walks the visual Parent chain upward from the stack frame and returns the first Page, or
    /// null when none is found; every caller here dereferences the result.
    /// </summary>
    private Page Page {
      get {
        System.Windows.FrameworkElement parent = m_stackFrame;

        while(parent != null) {
          if(parent is Page) {
            return (Page)parent;
          }

          parent = (System.Windows.FrameworkElement)parent.Parent;
        }

        return null;
      }
    }

    public bool IsOpen {
      get { return m_isOpen; }
    }
  }
}
