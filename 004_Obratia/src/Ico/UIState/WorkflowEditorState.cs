/*
 * Saves and restores the workflow editor's canvas state and zoom level for the Border that hosts
 * the editor. The Border's DataContext must be a WorkflowEditorViewModel, which handles the canvas
 * part itself. The zoom level is read from and written to the Slider found in the Border's visual
 * tree.
 */
using System.Windows;
using System.Windows.Controls;
using Obratia.Ico.Editor;
using Obratia.Ico.Properties;
using System;

using Obratia.Outrun.Utilities.WpfUtilities;

namespace Obratia.Ico.UIState
{
   public class WorkflowEditorState : UIState<Border>
   {  
       public WorkflowEditorState(Border mainGrid) : base(mainGrid)
       {
           editorViewModel = mainGrid.DataContext as WorkflowEditorViewModel;
           // Fails at construction, not later during Load or Save, when the DataContext is missing
           // or of another type.
           if (editorViewModel == null)
           {
               throw new ArgumentException("Was expecting a WorkflowEditorViewModel instance as mainGrid's DataContext");
           }

           //Let's find the zoom slider because we need to restore it's value.
           zoomSlider = VisualTreeHelperExtensions.FindVisualChild<Slider>(mainGrid);
           
       }

       public override void Load()
       {
           // Canvas state is restored before the zoom value is applied to the slider.
           editorViewModel.RestoreEditorCanvasState();
           zoomSlider.Value = Obratia.Ico.Properties.Settings.Default.WorkflowEditorZoomLevel;
       }

       public override void Save()
       {
           editorViewModel.SaveEditorCanvasState();
           Obratia.Ico.Properties.Settings.Default.WorkflowEditorZoomLevel = zoomSlider.Value;
       }

       private WorkflowEditorViewModel editorViewModel;
       private Slider zoomSlider;
    }
}
