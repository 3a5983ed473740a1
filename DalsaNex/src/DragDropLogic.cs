/*
 * Lists blocks and lets the user drag a copy of one out. BlockBox wraps each item in a
 * BlockBoxItem. A BlockBoxItem shows a tooltip with the block's description. It also records where
 * a mouse press happened. On a later move with the left button held, it saves its content as XAML,
 * packs that into a DragObject and starts a copy drag.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Markup;
using BelviLia;
 

namespace DalsaNex
{
  internal class BlockBox : ItemsControl
  {
    private Size itemSize = new Size(80, 40);
    public Size ItemSize
    {
      get { return itemSize; }
      set { itemSize = value; }
    }

    protected override DependencyObject GetContainerForItemOverride()
    {
      // Every generated container is a BlockBoxItem, so each item gets the tooltip and drag
      // handling below.
      return new BlockBoxItem();
    }


    protected override bool IsItemItsOwnContainerOverride(object item)
    {
      // Items that are already BlockBoxItems are used as they are instead of being wrapped again.
      return item is BlockBoxItem;
    }

  }

  /// <summary>
  /// A ContentControl for use with the BlockBox.
  ///
  /// Handles wiring up mouse down/move events, and handles
  /// starting a drag.
  /// </summary>
  public class BlockBoxItem : ContentControl
  {
    static BlockBoxItem()
    {
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(BlockBoxItem),
        new FrameworkPropertyMetadata(typeof(BlockBoxItem)));
    }


    //called when the block item is initalize
    protected override void OnContentChanged(object oldContent, object newContent)
    {
      base.OnContentChanged(oldContent, newContent);
      // The exact type comparison means subclasses of VisualBlock get no tooltip.
      if (newContent != null && newContent.GetType() == typeof(VisualBlock))
      {
        VisualBlock Content = (VisualBlock)newContent;
        TextBlock tooltiptext = new TextBlock();
        tooltiptext.Text = Content.Description;
        this.ToolTip = tooltiptext;//turns on the tool tip
      }
    }

    private Point? dragStartPoint = null;

    protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
    {
      base.OnPreviewMouseDown(e);
      // A press of any button sets the start point, but only a move with the left button held acts
      // on it.
      dragStartPoint = new Point?(e.GetPosition(this));
    }


    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);
      // Releasing the left button clears the start point, so later moves do not start a drag.
      if (e.LeftButton != MouseButtonState.Pressed)
        dragStartPoint = null;
      if (dragStartPoint.HasValue)
      {

        // Get the dragged block tile.
        string data = XamlWriter.Save(this.Content);
        DragObject dragData = new DragObject();
        dragData.Xaml = data;
        VisualBlock blockPasser;
        // The port lists are copied only when the saved XAML text names VisualBlock.
        if (data.Contains("VisualBlock"))
        {
          blockPasser = (VisualBlock)this.Content;
          dragData.Inputs = blockPasser.Inputs;
          dragData.Outputs = blockPasser.Outputs;
          dragData.InputNames = blockPasser.InputNames;
          dragData.OutputNames = blockPasser.OutputNames;
        }
        // Finally, let's get the blockbox and scale the blocktile.. 
        WrapPanel parent = VisualTreeHelper.GetParent(this) as WrapPanel;
       
        if (parent != null)
        {
          double shrinkFactor = 0.5;
          // The width uses 0.8 and the height 0.5, so ItemWidth 100 and ItemHeight 60 give 80 by
          // 30.
          dragData.DesiredSize = new Size(parent.ItemWidth * (shrinkFactor + 0.3), parent.ItemHeight * shrinkFactor);
        }

        // The drag starts only when the node manager's Nodes is not null, but the event is marked
        // handled either way.
        if (basic_settup.Instance.thisNodeManager.Nodes != null)
          if (this != null && dragData != null)//there is an object to drag
            DragDrop.DoDragDrop(this, dragData, DragDropEffects.Copy);
        e.Handled = true;
      }
    }
  }


}
