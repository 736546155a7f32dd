/*
 * Lists the pens of one chart collection so the user can add, mark and delete them, and edit the
 * selected one in the embedded PenPanel. Show fills m_pens with a PenReference per pen, keeps the
 * collection itself for direct removals and additions, and reveals the shared overlay. Selecting a
 * row loads that pen into the editor. Applied edits and deletions set a changed flag, which
 * OnClose turns into one PenChanged event after it prunes pens that lack their required links.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using MisaLio.Client.Resources.Trends;
using MisaLio.Client.Navigation;

namespace MisaLio.Client.Trend
{
    /// <summary>
    /// Pairs a pen with the delete check box state, which the list binds two-way.
    /// </summary>
    [System.ComponentModel.DesignTimeVisibleAttribute(false)]
    public class PenReference
    {
        private Pen m_pen;
        private bool m_bIsDelete;

        public Pen Pen
        {
            get
            {
                return m_pen;
            }
            set
            {
                m_pen = value;
            }
        }

        public bool IsDelete
        {
            get
            {
                return m_bIsDelete;
            }
            set
            {
                m_bIsDelete = value;
            }
        }

        public PenReference(Pen pen)
        {
            this.Pen = pen;
            this.IsDelete = false;
        }
    }

    public partial class PensPanel : UserControl
    {
        private ObservableCollection<PenReference> m_pens =
            new ObservableCollection<PenReference>();

        /// <summary>
        /// Set by applied edits and by deletions since the last Show; OnClose raises PenChanged
        /// only when it is true.
        /// </summary>
        private bool m_bNewPenAdded;
        private Type m_penType;
        private PenCollection m_penCollection;

        public event PenChangedEventHandler PenChanged = null;

        public PensPanel()
        {
            InitializeComponent();
            _penPanel.PenChanged += PenChangedHandler;
        }

        private void PenChangedHandler()
        {
            m_bNewPenAdded = true;
        }

        public void Show(PenCollection pens, Type penType)
        {
            // Show and OnClose expect the parent to be a Grid that holds an element named
            // _overlayBorder.
            Border border =
                ((Parent as Grid).FindName("_overlayBorder")
                    as Border);
            border.Visibility = Visibility.Visible;
            
            m_pens.Clear();
            foreach (Pen pen in pens)
                m_pens.Add(new PenReference(pen));

            this._pensGrid.ItemsSource = m_pens;

            this._penPanel.ExistingPens = pens;
            m_penType = penType;
            m_bNewPenAdded = false;
            m_penCollection = pens;
            this.Visibility = Visibility.Visible;
            _controlRootBorder.UpdateLayout();
        }

        /// <summary>
        /// A pen needs an Id, and a live pen also needs a non-empty DataSource and TemplateName;
        /// pens that fail this are dropped on close.
        /// </summary>
        private bool LivePenHasValidLinks(Pen pen)
        {
            if (pen.Id == null)
                return false;

            LivePen livePen = pen as LivePen;
            if (livePen != null)
            {
                if (string.IsNullOrEmpty(livePen.DataSource) ||
                    string.IsNullOrEmpty(livePen.TemplateName))
                    return false;
            }
            return true;
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            for( int i = 0; i < m_pens.Count; i++)
            {
                // if the live pen is not connected, delete it silently
                // even if the closed cancel
                if (LivePenHasValidLinks(m_pens[i].Pen) == false)
                {
                    bool isRemoved = m_penCollection.Remove(m_pens[i].Pen);
                    m_pens.RemoveAt(i);
                    // Stepping i back makes the loop recheck the index that the next pen moved
                    // into; with pens A, B, C and B invalid, i goes from 1 to 0 and the next pass
                    // checks C at index 1.
                    i--;
                }
            }

            if (true == m_bNewPenAdded && PenChanged != null)
                PenChanged();

            // hide the overlay border
            Border border =
                ((Parent as Grid).FindName("_overlayBorder")
                    as Border);
            border.Visibility = Visibility.Collapsed;

            this.Visibility = Visibility.Collapsed;
        }

        private void _deleteButton_Click(object sender, RoutedEventArgs e)
        {
            // Marked rows are gathered first and removed afterwards, because removing from m_pens
            // inside its own foreach would break the enumeration.
            List<PenReference> itemsForRemoval = new List<PenReference>();
            foreach (PenReference pen in m_pens)
            {
                if (pen.IsDelete)
                {
                    if (pen.Pen == null)
                        continue;
                    itemsForRemoval.Add(pen);
                    m_penCollection.Remove(pen.Pen);
                    m_bNewPenAdded = true;
                }
            }

            foreach (PenReference pen in itemsForRemoval)
            {
                m_pens.Remove(pen);
            }
        }

        private void _pensGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems == null ||
                e.AddedItems.Count == 0)
            {
                _penPanel.SetDataContext(null);
                return;
            }

            // Only the first newly selected row is edited; a cleared selection hides the editor.
            _penPanel.SetDataContext(
                (e.AddedItems[0] as PenReference).Pen);
        }

        private void _addButton_Click(object sender, RoutedEventArgs e)
        {
            // Any requested type other than LivePen yields a HistoricalPen.
            Pen pen =
                (m_penType != typeof(LivePen) ?
                    new HistoricalPen() as Pen: 
                    new LivePen("Pen", Guid.NewGuid().ToString()) as Pen);

            PenReference pr = new PenReference(pen);

            // The pen joins the chart collection at once, and selecting its row opens it in the
            // editor through the selection handler.
            m_pens.Add(pr);
            m_penCollection.Add(pen);
            _pensGrid.SelectedItem = pr;
        }
    }
}
