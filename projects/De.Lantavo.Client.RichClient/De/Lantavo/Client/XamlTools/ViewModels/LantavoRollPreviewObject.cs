using De.DorraRo.Model;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// One print object as the roll preview draws it: the panel it prints, where it sits on the roll
    /// and how much room it takes (mm), with its copy and set number.
    /// </summary>
    public class LantavoRollPreviewObject
    {
        public LantavoRollPreviewObject(LantavoJobPanel jobPanel, LantavoMillimeterPosition position, LantavoMillimeterSize size, int copyNumber, int setNumber)
        {
            JobPanel = jobPanel;
            Position = position;
            Size = size;
            CopyNumber = copyNumber;
            SetNumber = setNumber;
        }

        public LantavoJobPanel JobPanel { get; private set; }

        public LantavoMillimeterPosition Position { get; private set; }

        public LantavoMillimeterSize Size { get; private set; }

        public int CopyNumber { get; private set; }

        public int SetNumber { get; private set; }
    }
}
