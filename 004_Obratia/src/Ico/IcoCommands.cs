/*
 * Declares the application's WPF routed commands and exposes one shared instance of each through
 * static properties of IcoCommands. Each command is its own subclass of RoutedUICommand and has no
 * behaviour of its own. Invoking a command raises routed CanExecute and Executed events that
 * travel from the target element up the tree to the first CommandBinding for that exact instance.
 * Some subclasses add keyboard gestures in their constructors. Those gestures take effect only
 * while the focus is inside an element on whose route a binding for that command exists.
 */
using System.Windows.Input;
using Obratia.Ico.Inspector.Controls;

namespace Obratia.Ico
{
    /// <summary>
    /// Static holder for the shared command instances. CommandBindings match commands by reference,
    /// so every binding and every command source must use these same objects. A freshly constructed
    /// command of the same type would never reach the handlers bound to the instance held here. All
    /// field initializers run together before the class is first used, and that is when each
    /// constructor below fills its gesture list.
    /// </summary>
    public static class IcoCommands
    {
        /// <summary>
        /// Each pair is a private static field, created once by its initializer, plus a getter-only
        /// property that returns it, so the instance can't be swapped at runtime. Adding a command
        /// takes both its class further down and a field and property pair here.
        /// </summary>
        static ExportWorkspaceCommand exportWorkspaceCommand = new ExportWorkspaceCommand();
        public static ExportWorkspaceCommand ExportWorkspaceCommand { get { return exportWorkspaceCommand; } }

        /// <summary>
        /// The export commands, and the cluster and save-as commands after them, add no gestures,
        /// so they run only through a command source such as a menu item or button, an input
        /// binding, or an explicit Execute call.
        /// </summary>
        static ExportTaskCommand exportTaskCommand = new ExportTaskCommand();
        public static ExportTaskCommand ExportTaskCommand { get { return exportTaskCommand; } }  

        static ShowClusterCommand showClusterCommand = new ShowClusterCommand();
        public static ShowClusterCommand ShowClusterCommand { get { return showClusterCommand; } }

        static SaveAsWorkflowCommand saveAsWorkflowCommand = new SaveAsWorkflowCommand();
        public static SaveAsWorkflowCommand SaveAsWorkflowCommand { get { return saveAsWorkflowCommand; } }

        static SaveAsTaskCommand saveAsTaskCommand = new SaveAsTaskCommand();
        public static SaveAsTaskCommand SaveAsTaskCommand { get { return saveAsTaskCommand; } }

        /// <summary>
        /// Despite their names, these two mouse-related commands add no MouseGesture or key
        /// gesture. Whatever raises them has to call them directly or bind them as a command
        /// source.
        /// </summary>
        static OnDoubleClickCommand onDoubleClickCommand = new OnDoubleClickCommand();
        public static OnDoubleClickCommand OnDoubleClickCommand { get { return onDoubleClickCommand; } }

        static OnMouseDragStartCommand onMouseDragStartCommand = new OnMouseDragStartCommand();
        public static OnMouseDragStartCommand OnMouseDragStartCommand { get { return onMouseDragStartCommand; } }

        static FileBrowserSearchCommand fileBrowserSearchCommand = new FileBrowserSearchCommand();
        public static FileBrowserSearchCommand FileBrowserSearchCommand { get { return fileBrowserSearchCommand; } }

        /// <summary>
        /// Refresh has F5, while the refresh-all command after it has no gesture, so the key
        /// reaches only the single refresh.
        /// </summary>
        static FileBrowserRefreshCommand fileBrowserRefreshCommand = new FileBrowserRefreshCommand();
        public static FileBrowserRefreshCommand FileBrowserRefreshCommand { get { return fileBrowserRefreshCommand; } }

        static FileBrowserRefreshAllCommand fileBrowserRefreshAllCommand = new FileBrowserRefreshAllCommand();
        public static FileBrowserRefreshAllCommand FileBrowserRefreshAllCommand { get { return fileBrowserRefreshAllCommand; } }

        static FileBrowserNewFolderCommand fileBrowserNewFolderCommand = new FileBrowserNewFolderCommand();
        public static FileBrowserNewFolderCommand FileBrowserNewFolderCommand { get { return fileBrowserNewFolderCommand; } }

        /// <summary>
        /// This command and the tree view item one below both take the Delete key. Which handler
        /// runs depends on which binding the key event meets first, starting from the focused
        /// element.
        /// </summary>
        static FileBrowserDeleteFolderCommand fileBrowserDeleteFolderCommand = new FileBrowserDeleteFolderCommand();
        public static FileBrowserDeleteFolderCommand FileBrowserDeleteFolderCommand { get { return fileBrowserDeleteFolderCommand; } }

        static FileBrowserDeleteTreeViewItemCommand fileBrowserDeleteTreeViewItemCommand = new FileBrowserDeleteTreeViewItemCommand();
        public static FileBrowserDeleteTreeViewItemCommand FileBrowserDeleteTreeViewItemCommand { get { return fileBrowserDeleteTreeViewItemCommand; } }

        /// <summary>
        /// The support, about, preferences, message window and help commands that follow have no
        /// gestures of their own.
        /// </summary>
        static ShowSupportInformationCommand showSupportInfomationCommand = new ShowSupportInformationCommand();
        public static ShowSupportInformationCommand ShowSupportInformationCommand { get { return showSupportInfomationCommand; } }

        static ShowAboutCommand showAboutCommand = new ShowAboutCommand();
        public static ShowAboutCommand ShowAboutCommand { get { return showAboutCommand; } }

        static ShowPreferencesCommand showPreferencesCommand = new ShowPreferencesCommand();
        public static ShowPreferencesCommand ShowPreferencesCommand { get { return showPreferencesCommand; } }

        static ShowMessageWindowCommand showMessageWindowCommand = new ShowMessageWindowCommand();
        public static ShowMessageWindowCommand ShowMessageWindowCommand { get { return showMessageWindowCommand; } }

        static ShowHelpCommand showHelpCommand = new ShowHelpCommand();
        public static ShowHelpCommand ShowHelpCommand { get { return showHelpCommand; } }

        /// <summary>
        /// The license commands here and further down (add, remove, deactivate, copy serial number)
        /// are four independent instances with no gestures. Each needs its own binding to do
        /// anything.
        /// </summary>
        static RemoveLicenseCommand removeLicenseCommand = new RemoveLicenseCommand();
        public static RemoveLicenseCommand RemoveLicenseCommand { get { return removeLicenseCommand; } }

        static AddLicenseCommand addLicenseCommand = new AddLicenseCommand();
        public static AddLicenseCommand AddLicenseCommand { get { return addLicenseCommand; } }

        static NewEncoderCommand newEncoderCommand = new NewEncoderCommand();
        public static NewEncoderCommand NewEncoderCommand { get { return newEncoderCommand; } }

        /// <summary>
        /// The add-as commands for source, watch and destination all use the numeric keypad plus
        /// key. They are told apart only by the modifier set: none, Ctrl or Alt.
        /// </summary>
        static FileBrowserAddAsSourceCommand fileBrowserAddAsSourceCommand = new FileBrowserAddAsSourceCommand();
        public static FileBrowserAddAsSourceCommand FileBrowserAddAsSourceCommand { get { return fileBrowserAddAsSourceCommand; } }

        static FileBrowserOpenInExplorerCommand fileBrowserOpenInExplorerCommand = new FileBrowserOpenInExplorerCommand();
        public static FileBrowserOpenInExplorerCommand FileBrowserOpenInExplorerCommand { get { return fileBrowserOpenInExplorerCommand; } }

        static FileBrowserOpenInMediaPlayerCommand fileBrowserOpenInMediaCommand = new FileBrowserOpenInMediaPlayerCommand();
        public static FileBrowserOpenInMediaPlayerCommand FileBrowserOpenInMediaPlayerCommand { get { return fileBrowserOpenInMediaCommand; } }

        static FileBrowserAddAsWatchCommand fileBrowserAddAsWatchCommand = new FileBrowserAddAsWatchCommand();
        public static FileBrowserAddAsWatchCommand FileBrowserAddAsWatchCommand { get { return fileBrowserAddAsWatchCommand; } }

        static FileBrowserAddAsDestinationCommand fileBrowserAddAsDestinationCommand = new FileBrowserAddAsDestinationCommand();
        public static FileBrowserAddAsDestinationCommand FileBrowserAddAsDestinationCommand { get { return fileBrowserAddAsDestinationCommand; } }

        static ShowPreviewCommand showPreviewCommand = new ShowPreviewCommand();
        public static ShowPreviewCommand ShowPreviewCommand { get { return showPreviewCommand; } }

        static OrganizeTaskCommand organizeTaskCommand = new OrganizeTaskCommand();
        public static OrganizeTaskCommand OrganizeTaskCommand { get { return organizeTaskCommand; } }

        static ShowOrHideLibraryCommand showOrHideLibraryCommand = new ShowOrHideLibraryCommand();
        public static ShowOrHideLibraryCommand ShowOrHideLibraryCommand { get { return showOrHideLibraryCommand; } }

        static ShowOrHideMediaBrowserCommand showOrHideMediaBrowserCommand = new ShowOrHideMediaBrowserCommand();
        public static ShowOrHideMediaBrowserCommand ShowOrHideMediaBrowserCommand { get { return showOrHideMediaBrowserCommand; } }

        static ShowOrHideInspectorCommand showOrHideInspectorCommand = new ShowOrHideInspectorCommand();
        public static ShowOrHideInspectorCommand ShowOrHideInspectorCommand { get { return showOrHideInspectorCommand; } }

        /// <summary>
        /// The four browse commands share the Ctrl+Alt prefix and differ only by letter: D, E, S
        /// and W.
        /// </summary>
        static BrowseDeploymentsCommand browseDeploymentsCommand = new BrowseDeploymentsCommand();
        public static BrowseDeploymentsCommand BrowseDeploymentsCommand { get { return browseDeploymentsCommand; } }

        static BrowseEncodersCommand browseEncodersCommand = new BrowseEncodersCommand();
        public static BrowseEncodersCommand BrowseEncodersCommand { get { return browseEncodersCommand; } }

        static BrowseSourcesCommand browseSourcesCommand = new BrowseSourcesCommand();
        public static BrowseSourcesCommand BrowseSourcesCommand { get { return browseSourcesCommand; } }

        static BrowseWorkflowsCommand browseWorkflowsCommand = new BrowseWorkflowsCommand();
        public static BrowseWorkflowsCommand BrowseWorkflowsCommand { get { return browseWorkflowsCommand; } }

        static DeactivateLicenseCommand deactivateLicenseCommand = new DeactivateLicenseCommand();
        public static DeactivateLicenseCommand DeactivateLicenseCommand { get { return deactivateLicenseCommand; } }

        static CopyLicenseSerialnumberCommand copyLicenseSerialnumberCommand = new CopyLicenseSerialnumberCommand();
        public static CopyLicenseSerialnumberCommand CopyLicenseSerialnumberCommand { get { return copyLicenseSerialnumberCommand; } }

        /// <summary>
        /// Ctrl+D here and Ctrl+Alt+D on BrowseDeploymentsCommand do not clash, because a
        /// KeyGesture matches only when the held modifiers equal its own exactly.
        /// </summary>
        static DuplicateTaskCommand duplicateTaskCommand = new DuplicateTaskCommand();
        public static DuplicateTaskCommand DuplicateTaskCommand { get { return duplicateTaskCommand; } }

        static RemoveTaskCommand removeTaskCommand = new RemoveTaskCommand();
        public static RemoveTaskCommand RemoveTaskCommand { get { return removeTaskCommand; } }

        static RenameTaskCommand renameTaskCommand = new RenameTaskCommand();
        public static RenameTaskCommand RenameTaskCommand { get { return renameTaskCommand; } }

        /// <summary>
        /// The New creation commands have no gestures. They are distinct instances from the
        /// Library-prefixed creation commands further down.
        /// </summary>
        static NewFileListCommand newFileListCommand = new NewFileListCommand();
        public static NewFileListCommand NewFileListCommand { get { return newFileListCommand; } }

        static NewMonitorCommand newMonitorCommand = new NewMonitorCommand();
        public static NewMonitorCommand NewMonitorCommand { get { return newMonitorCommand; } }

        static NewIseqCommand newIseqCommand = new NewIseqCommand();
        public static NewIseqCommand NewIseqCommand { get { return newIseqCommand; } }

        static NewDesktopDeploymentCommand newDesktopDeploymentCommand = new NewDesktopDeploymentCommand();
        public static NewDesktopDeploymentCommand NewDesktopDeploymentCommand { get { return newDesktopDeploymentCommand; } }

        static NewYouTubeCommand newYouTubeCommand = new NewYouTubeCommand();
        public static NewYouTubeCommand NewYouTubeCommand { get { return newYouTubeCommand; } }

        /// <summary>
        /// Submit fires on Ctrl+R and the MBR variant on Ctrl+B.
        /// </summary>
        static SubmitCommand submitCommand = new SubmitCommand();
        public static SubmitCommand SubmitCommand { get { return submitCommand; } }

        static SubmitMBRCommand submitMBRCommand = new SubmitMBRCommand();
        public static SubmitMBRCommand SubmitMBRCommand { get { return submitMBRCommand; } }       

        /// <summary>
        /// The three bookmark commands are independent instances. Nothing in this class orders Ok
        /// or Cancel after an edit has started; that sequencing is up to whatever binds them.
        /// </summary>
        static EditBookmark editBookmark = new EditBookmark();
        public static EditBookmark EditBookmark { get { return editBookmark; } }

        static EditBookmarkCancel editBookmarkCancel = new EditBookmarkCancel();
        public static EditBookmarkCancel EditBookmarkCancel { get { return editBookmarkCancel; } }

        static EditBookmarkOk editBookmarkOk = new EditBookmarkOk();
        public static EditBookmarkOk EditBookmarkOk { get { return editBookmarkOk; } }

        static SetAsDeploymentForAllEncodersCommand setAsDeploymentForAllEncodersCommand = new SetAsDeploymentForAllEncodersCommand();
        public static SetAsDeploymentForAllEncodersCommand SetAsDeploymentForAllEncodersCommand { get { return setAsDeploymentForAllEncodersCommand; } }

        /// <summary>
        /// These Library creation commands are separate types and instances from
        /// NewDesktopDeploymentCommand, NewEncoderCommand and the rest, so a binding for one set
        /// never handles the other.
        /// </summary>
        static LibraryNewDesktopDeploymentCommand libraryNewDesktopDeploymentCommand = new LibraryNewDesktopDeploymentCommand();
        public static LibraryNewDesktopDeploymentCommand LibraryNewDesktopDeploymentCommand { get { return libraryNewDesktopDeploymentCommand; } }

        static LibraryNewEncoderCommand libraryNewEncoderCommand = new LibraryNewEncoderCommand();
        public static LibraryNewEncoderCommand LibraryNewEncoderCommand { get { return libraryNewEncoderCommand; } }

        static LibraryNewFileListCommand libraryNewFileListCommand = new LibraryNewFileListCommand();
        public static LibraryNewFileListCommand LibraryNewFileListCommand { get { return libraryNewFileListCommand; } }
        
        static LibraryNewMonitorCommand libraryNewMonitorCommand = new LibraryNewMonitorCommand();
        public static LibraryNewMonitorCommand LibraryNewMonitorCommand { get { return libraryNewMonitorCommand; } }

        static LibraryNewYouTubeCommand libraryNewYouTubeCommand = new LibraryNewYouTubeCommand();
        public static LibraryNewYouTubeCommand LibraryNewYouTubeCommand { get { return libraryNewYouTubeCommand; } }

        /// <summary>
        /// The four inspector media commands carry no media-key gestures, so playback control
        /// reaches them only through command sources or explicit calls.
        /// </summary>
        static PlayInspectorMediaCommand playInspectorMediaCommand = new PlayInspectorMediaCommand();
        public static PlayInspectorMediaCommand PlayInspectorMediaCommand { get { return playInspectorMediaCommand; } }

        static PauseInspectorMediaCommand pauseInspectorMediaCommand = new PauseInspectorMediaCommand();
        public static PauseInspectorMediaCommand PauseInspectorMediaCommand { get { return pauseInspectorMediaCommand; } }

        static ForwardsInspectorMediaCommand forwardsInspectorMediaCommand = new ForwardsInspectorMediaCommand();
        public static ForwardsInspectorMediaCommand ForwardsInspectorMediaCommand { get { return forwardsInspectorMediaCommand; } }

        static BackwardsInspectorMediaCommand backwardsInspectorMediaCommand = new BackwardsInspectorMediaCommand();
        public static BackwardsInspectorMediaCommand BackwardsInspectorMediaCommand { get { return backwardsInspectorMediaCommand; } }

    }

    /// <summary>
    /// The parameterless base constructor is used, so no Text, Name or owner type is set. Any label
    /// a menu item or button shows for this command has to come from that element.
    /// </summary>
    public class ShowMessageWindowCommand : RoutedUICommand
    {
        public ShowMessageWindowCommand()
        {
        }
    }

    public class ExportWorkspaceCommand : RoutedUICommand
    {
        public ExportWorkspaceCommand()
        {           
        }
    }

    public class ShowHelpCommand : RoutedUICommand
    {
        public ShowHelpCommand()
        {
        }
    }
            
    public class ExportTaskCommand : RoutedUICommand
    {
        public ExportTaskCommand()
        {
        }
    }

    public class OnDoubleClickCommand : RoutedUICommand
    {
        public OnDoubleClickCommand()
        {
        }
    }

    public class OnMouseDragStartCommand : RoutedUICommand
    {
        public OnMouseDragStartCommand()
        {
        }
    }

    public class FileBrowserSearchCommand : RoutedUICommand
    {
        public FileBrowserSearchCommand()
        {
        }
    }

    /// <summary>
    /// F5 can stand alone because KeyGesture accepts function keys with no modifier. A plain letter
    /// key without Ctrl, Alt or Windows would make the KeyGesture constructor throw, and that
    /// exception would surface as a TypeInitializationException on first use of IcoCommands.
    /// </summary>
    public class FileBrowserRefreshCommand : RoutedUICommand
    {
        public FileBrowserRefreshCommand()
        {
            // F5 Key
            InputGestures.Add( new KeyGesture( Key.F5 ) );
        }
    }

    /// <summary>
    /// Delete is also a key that KeyGesture accepts without a modifier.
    /// </summary>
    public class FileBrowserDeleteFolderCommand : RoutedUICommand
    {
        public FileBrowserDeleteFolderCommand()
        {
            // Delete Key
            InputGestures.Add( new KeyGesture( Key.Delete ) );
        }
    }

    /// <summary>
    /// Shares Delete with FileBrowserDeleteFolderCommand. When both are bound along the focus
    /// route, the binding nearest the focused element is found first.
    /// </summary>
    public class FileBrowserDeleteTreeViewItemCommand : RoutedUICommand
    {
        public FileBrowserDeleteTreeViewItemCommand()
        {
            // Delete Key
            InputGestures.Add( new KeyGesture( Key.Delete ) );
        }
    }

    public class ShowSupportInformationCommand : RoutedUICommand
    {
        public ShowSupportInformationCommand()
        {
        }
    }

    public class ShowAboutCommand : RoutedUICommand
    {
        public ShowAboutCommand()
        {
        }
    }

    public class ShowPreferencesCommand : RoutedUICommand
    {
        public ShowPreferencesCommand()
        {
        }
    }

    public class RemoveLicenseCommand : RoutedUICommand
    {
        public RemoveLicenseCommand()
        {
        }
    }

    public class CopyLicenseSerialnumberCommand : RoutedUICommand
    {
        public CopyLicenseSerialnumberCommand()
        {
        }
    }

    public class DeactivateLicenseCommand : RoutedUICommand
    {
        public DeactivateLicenseCommand()
        {
        }
    }

    public class AddLicenseCommand : RoutedUICommand
    {
        public AddLicenseCommand()
        {
        }
    }

    public class NewEncoderCommand : RoutedUICommand
    {
        public NewEncoderCommand()
        {
        }
    }

    /// <summary>
    /// Key.Add is the numeric keypad plus key, so the plus key on the main keyboard does not
    /// trigger this command.
    /// </summary>
    public class FileBrowserAddAsSourceCommand : RoutedUICommand
    {
        public FileBrowserAddAsSourceCommand()
        {
            // Add
            InputGestures.Add( new KeyGesture( Key.Add ) );
        }
    }

    /// <summary>
    /// Distinct from BrowseEncodersCommand's Ctrl+Alt+E, because Alt must be absent for this
    /// gesture to match.
    /// </summary>
    public class FileBrowserOpenInExplorerCommand : RoutedUICommand
    {
        public FileBrowserOpenInExplorerCommand()
        {
            // Ctrl + E
            InputGestures.Add( new KeyGesture( Key.E, ModifierKeys.Control ) );
        }
    }

    /// <summary>
    /// Same keypad plus key as FileBrowserAddAsSourceCommand, but it matches only when Ctrl alone
    /// is held.
    /// </summary>
    public class FileBrowserAddAsWatchCommand : RoutedUICommand
    {
        public FileBrowserAddAsWatchCommand()
        {
            // Ctrl Add
            InputGestures.Add( new KeyGesture( Key.Add, ModifierKeys.Control ) );
        }
    }

    /// <summary>
    /// Matches only with Alt alone held. Alt with Ctrl would match neither this command nor the
    /// watch command.
    /// </summary>
    public class FileBrowserAddAsDestinationCommand : RoutedUICommand
    {
        public FileBrowserAddAsDestinationCommand()
        {
            // Alt Add
            InputGestures.Add( new KeyGesture( Key.Add, ModifierKeys.Alt ) );
        }
    }

    /// <summary>
    /// The Library creation commands get no gestures, so each runs only where a source or code
    /// invokes it.
    /// </summary>
    public class LibraryNewDesktopDeploymentCommand : RoutedUICommand
    {
        public LibraryNewDesktopDeploymentCommand()
        {
        }
    }

    public class LibraryNewEncoderCommand : RoutedUICommand
    {
        public LibraryNewEncoderCommand()
        {
        }
    }

    public class LibraryNewFileListCommand : RoutedUICommand
    {
        public LibraryNewFileListCommand()
        {
        }
    }

    public class LibraryNewMonitorCommand : RoutedUICommand
    {
        public LibraryNewMonitorCommand()
        {
        }
    }

    public class LibraryNewYouTubeCommand : RoutedUICommand
    {
        public LibraryNewYouTubeCommand()
        {
        }
    }

    /// <summary>
    /// The two modifiers are combined with a bitwise OR of the ModifierKeys flags. The gesture then
    /// requires exactly Ctrl and Alt, with no Shift.
    /// </summary>
    public class OrganizeTaskCommand : RoutedUICommand
    {
        public OrganizeTaskCommand()
        {
            // Ctrl + Alt + O
            InputGestures.Add( new KeyGesture(Key.O, ModifierKeys.Control | ModifierKeys.Alt ) );
        }
    }

    public class ShowOrHideLibraryCommand : RoutedUICommand
    {
        public ShowOrHideLibraryCommand()
        {
            // Ctrl + L
            InputGestures.Add( new KeyGesture( Key.L, ModifierKeys.Control ) );
        }
    }

    /// <summary>
    /// Same Ctrl+Alt pattern as the other browse commands. Changing a letter means checking it
    /// against the Ctrl-only gestures too, for example E and D.
    /// </summary>
    public class BrowseWorkflowsCommand : RoutedUICommand
    {
        public BrowseWorkflowsCommand()
        {
            // Ctrl + Alt + W
            InputGestures.Add( new KeyGesture( Key.W, ModifierKeys.Control | ModifierKeys.Alt ) );
        }
    }

    public class BrowseSourcesCommand : RoutedUICommand
    {
        public BrowseSourcesCommand()
        {
            // Ctrl + Alt + S
            InputGestures.Add( new KeyGesture( Key.S, ModifierKeys.Control | ModifierKeys.Alt ) );
        }
    }

    public class BrowseEncodersCommand : RoutedUICommand
    {
        public BrowseEncodersCommand()
        {
            // Ctrl + Alt + E
            InputGestures.Add( new KeyGesture( Key.E, ModifierKeys.Control | ModifierKeys.Alt ) );
        }
    }

    public class BrowseDeploymentsCommand : RoutedUICommand
    {
        public BrowseDeploymentsCommand()
        {
            // Ctrl + Alt + D
            InputGestures.Add( new KeyGesture( Key.D, ModifierKeys.Control | ModifierKeys.Alt ) );
        }
    }

    /// <summary>
    /// Plain Ctrl+D. Adding Alt turns the same key into BrowseDeploymentsCommand instead.
    /// </summary>
    public class DuplicateTaskCommand : RoutedUICommand
    {
        public DuplicateTaskCommand()
        {
            // Ctrl + D
            InputGestures.Add( new KeyGesture( Key.D, ModifierKeys.Control  ) );
        }
    }

    /// <summary>
    /// Unlike the file browser delete commands, this one takes no Delete gesture, so pressing
    /// Delete never raises it through its own gesture list.
    /// </summary>
    public class RemoveTaskCommand : RoutedUICommand
    {
        public RemoveTaskCommand()
        {
            
        }
    }

    /// <summary>
    /// Has no gesture such as F2, so renaming starts only from a command source or an explicit
    /// call.
    /// </summary>
    public class RenameTaskCommand : RoutedUICommand
    {
        public RenameTaskCommand()
        {

        }
    }

    /// <summary>
    /// Ctrl+M with no other modifier.
    /// </summary>
    public class ShowOrHideMediaBrowserCommand : RoutedUICommand
    {
        public ShowOrHideMediaBrowserCommand()
        {
            // Ctrl + M
            InputGestures.Add( new KeyGesture( Key.M, ModifierKeys.Control ) );
        }
    }

    public class ShowOrHideInspectorCommand : RoutedUICommand
    {
        public ShowOrHideInspectorCommand()
        {
            // Ctrl + I
            InputGestures.Add( new KeyGesture( Key.I, ModifierKeys.Control ) );
        }
    }

    public class NewFileListCommand : RoutedUICommand
    {
        public NewFileListCommand()
        {
        }
    }

    public class NewMonitorCommand : RoutedUICommand
    {
        public NewMonitorCommand()
        {
        }
    }

    /// <summary>
    /// Like the other New commands, this has no gesture and depends entirely on its binding.
    /// </summary>
    public class NewIseqCommand : RoutedUICommand
    {
        public NewIseqCommand()
        {
        }
    }

    public class NewDesktopDeploymentCommand : RoutedUICommand
    {
        public NewDesktopDeploymentCommand()
        {
        }
    }

    public class NewYouTubeCommand : RoutedUICommand
    {
        public NewYouTubeCommand()
        {
        }
    }

    /// <summary>
    /// Ctrl+B with Ctrl alone. Shift or Alt held at the same time stops the match.
    /// </summary>
    public class SubmitMBRCommand : RoutedUICommand
    {
        public SubmitMBRCommand()
        {
            // Ctrl + B
            InputGestures.Add( new KeyGesture( Key.B, ModifierKeys.Control ) );
        }
    }

    /// <summary>
    /// Ctrl+R with Ctrl alone.
    /// </summary>
    public class SubmitCommand : RoutedUICommand
    {
        public SubmitCommand()
        {
            // Ctrl + R
            InputGestures.Add( new KeyGesture( Key.R, ModifierKeys.Control ) );
        }
    }

    /// <summary>
    /// Opens a bookmark edit. Its Ok and Cancel counterparts below are separate commands with their
    /// own bindings.
    /// </summary>
    public class EditBookmark : RoutedUICommand
    {
        public EditBookmark()
        {
        }
    }

    public class EditBookmarkOk : RoutedUICommand
    {
        public EditBookmarkOk()
        {
        }
    }

    public class EditBookmarkCancel : RoutedUICommand
    {
        public EditBookmarkCancel()
        {
        }
    }

    /// <summary>
    /// Carries no gesture. The text of the command name alone does not decide which encoders are
    /// affected; the bound handler does.
    /// </summary>
    public class SetAsDeploymentForAllEncodersCommand : RoutedUICommand
    {
        public SetAsDeploymentForAllEncodersCommand()
        { 
        }
    }
    /// <summary>
    /// No gesture is added, and the same holds for Pause, Forwards and Backwards below.
    /// </summary>
    public class PlayInspectorMediaCommand : RoutedUICommand
    {
        public PlayInspectorMediaCommand()
        {
        }
    }

    public class PauseInspectorMediaCommand : RoutedUICommand
    {
        public PauseInspectorMediaCommand()
        {
        }
    }

    public class ForwardsInspectorMediaCommand : RoutedUICommand
    {
        public ForwardsInspectorMediaCommand()
        {
        }
    }

    public class BackwardsInspectorMediaCommand : RoutedUICommand
    {
        public BackwardsInspectorMediaCommand()
        {
        }
    }

    public class ShowClusterCommand : RoutedUICommand
    {
        public ShowClusterCommand()
        {
        }
    }

    /// <summary>
    /// The two save-as commands are separate instances with no gestures, one for workflows and one
    /// for tasks.
    /// </summary>
    public class SaveAsWorkflowCommand : RoutedUICommand
    {
        public SaveAsWorkflowCommand()
        {
        }
    }

    public class SaveAsTaskCommand : RoutedUICommand
    {
        public SaveAsTaskCommand()
        {
        }
    }

    /// <summary>
    /// Has no gesture, which leaves F5 to FileBrowserRefreshCommand alone.
    /// </summary>
    public class FileBrowserRefreshAllCommand : RoutedUICommand
    {
        public FileBrowserRefreshAllCommand()
        {
        }
    }

    public class FileBrowserNewFolderCommand : RoutedUICommand
    {
        public FileBrowserNewFolderCommand()
        {
        }
    }

    /// <summary>
    /// Has no gesture, unlike the Ctrl+E command for opening in Explorer.
    /// </summary>
    public class FileBrowserOpenInMediaPlayerCommand : RoutedUICommand
    {
        public FileBrowserOpenInMediaPlayerCommand()
        {
        }
    }

    /// <summary>
    /// Has no gesture. The class is registered in IcoCommands as ShowPreviewCommand.
    /// </summary>
    public class ShowPreviewCommand : RoutedUICommand
    {
        public ShowPreviewCommand()
        {
        }
    }
}
