using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace MisaLio.Client.Navigation
{
    /// <summary>
    /// Allows an object to be relocated by drag (as long as the object has
    /// Canvas.Top and Canvas.Left attributes).
    /// Pointer movements anywhere on target object are tracked.
    /// (Implemented with entry from 
    /// http://msdn.microsoft.com/en-us/library/cc681173%28v=VS.95%29.aspx)
    /// 
    /// This could not be a static class because it needs ability for individual
    /// dragging.  However, it could be implemented as a wholly separate class
    /// with own namespace rather than in Client.Navigation (but Client.Navigation
    /// was chosen for convenience).
    /// </summary>
    public class FrameworkElementDragger
    {
        #region Private member vars
        Point m_beginDragPosition;
        bool m_isDragging = false;
        UserControl m_targetControl;
        #endregion //Private member vars

        /// <summary>
        /// Public default constructor
        /// </summary>
        public FrameworkElementDragger()
        {
        }

        /// <summary>
        /// Must be called in order to be able to drag this targetControl.
        /// 
        /// <param name="targetControl">Moving this control</param>
        /// </summary>
        public void Attach(UserControl targetControl)
        {
            m_targetControl = targetControl;

            //Attach event handlers of buttons
            m_targetControl.MouseLeftButtonDown += new MouseButtonEventHandler(OnMouseLeftButtonDown);
            m_targetControl.MouseLeftButtonUp += new MouseButtonEventHandler(OnMouseLeftButtonUp);
            m_targetControl.MouseMove += new MouseEventHandler(OnMouseMove);
        }

        /// <summary>
        /// Begin listening for canvas mouse move events while holding button
        /// down.
        /// 
        /// <param name="sender">FrameworkElement, not used</param>
        /// <param name="ea">MouseButtonEventArgs, contains cursor X,Y</param>
        /// </summary>
        private void OnMouseLeftButtonDown(Object sender, MouseButtonEventArgs ea)
        {
            ((sender as FrameworkElement)).CaptureMouse();
            m_beginDragPosition = ea.GetPosition(m_targetControl.Parent as Canvas);
            m_isDragging = true;
        }

        /// <summary>
        /// Moves target element during drag.
        /// 
        /// <param name="sender">FrameworkElement, not used</param>
        /// <param name="ea">MouseEventArgs, contains cursor X,Y</param>
        /// </summary>
        private void OnMouseMove(Object sender, MouseEventArgs ea)
        {
            if (m_isDragging)
            {
                Point newPosition = ea.GetPosition(m_targetControl.Parent as Canvas);
                m_targetControl.SetValue(Canvas.TopProperty,
                    (double)m_targetControl.GetValue(Canvas.TopProperty) + newPosition.Y - m_beginDragPosition.Y);
                m_targetControl.SetValue(Canvas.LeftProperty,
                    (double)m_targetControl.GetValue(Canvas.LeftProperty) + newPosition.X - m_beginDragPosition.X);
                m_beginDragPosition = newPosition;
            }
        }

        /// <summary>
        /// Update target with last position, stop drag mode
        /// 
        /// <param name="sender">FrameworkElement, not used</param>
        /// <param name="ea">MouseButtonEventArgs, contains cursor X,Y</param>
        /// </summary>
        private void OnMouseLeftButtonUp(Object sender, MouseButtonEventArgs ea)
        {
            if (m_isDragging)
            {
                Point newPosition = ea.GetPosition(m_targetControl.Parent as Canvas);
                m_targetControl.SetValue(Canvas.TopProperty,
                    (double)m_targetControl.GetValue(Canvas.TopProperty) + newPosition.Y - m_beginDragPosition.Y);
                m_targetControl.SetValue(Canvas.LeftProperty,
                    (double)m_targetControl.GetValue(Canvas.LeftProperty) + newPosition.X - m_beginDragPosition.X);
            }

            // stop dragging
            m_isDragging = false;
            (sender as FrameworkElement).ReleaseMouseCapture();
        }
    }
}
