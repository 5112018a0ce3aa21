/*
 * Timecode configuration whose options come from a separate gui XML file. The constructor
 * generates a temporary configuration from that file and adopts its options, help link and id. It
 * then empties the temporary configuration and removes it from the manager.
 */
using Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses.OldGui;

namespace Obratia.Outrun.Ico.ConfigurationLibrary.ComponentConfigurations.Handlers
{
    public class Timecode : Configuration
    {
        const string guiFilePath = "Resources/specialguixml/timecodegui.xml";
        private Configuration specialTimecodeConfiguration;

        public Timecode(ConfigurationManager configurationManager, string id)
            : base(configurationManager, id)
        {
            Name = "Timecode";

            guis specialGui = GuiConfigurationManager.Instance.LoadGuiXmlFile(guiFilePath);
            specialGui.gui[0].id = Id + "_configuration";

            this.specialTimecodeConfiguration = GuiConfigurationFactory.Instance.GenerateConfigurationFromGui(this.ConfigurationManager, specialGui);

            foreach (Option o in specialTimecodeConfiguration.Options.Values)
            {
                // Option ids must be unique here, because Dictionary.Add throws on a duplicate.
                Options.Add(o.Id, o);
                o.ParentConfiguration = this;
            }

            this.HelpLink = specialTimecodeConfiguration.HelpLink;

            // The clear comes only after the copy loop; clearing earlier would leave nothing to
            // adopt.
            specialTimecodeConfiguration.Options.Clear();
            this.Id = specialTimecodeConfiguration.Id;
            configurationManager.RemoveConfiguration(specialTimecodeConfiguration);

        }
    }
}
