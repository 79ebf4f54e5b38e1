/*
 * Holds a reader's EPUB display preferences as a SQLite row and turns them into JavaScript call
 * strings and color values for a rendering view. Setters keep font level and highlight index
 * within fixed ranges, so the Get methods can map each stored value through a switch. Highlight
 * lookups chain: the index picks a hex color, and that hex picks the CSS class used in the script.
 * Update writes the row through the injected repository and then broadcasts the change through the
 * message model, and it does nothing unless both are set.
 */
using CyriLia.Framework.Manager.Epub;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Repository;
using SQLite;
using System.Threading.Tasks;

namespace CyriLia.Framework.Model
{
    public class EpubSettingsModel : IEpubSettingsModel, IModelBase
    {

        #region Variable
        /// <summary>
        /// Holds -1 or 1 to 6 once assigned through FontLevel, but starts at 0, which
        /// GetScriptForFontLevel maps to null.
        /// </summary>
        private int _fontLevel;
        /// <summary>
        /// Starts at 1, so every highlight lookup gives yellow until a value is set.
        /// </summary>
        private int _activeHighlightColor = 1;
        #endregion


        #region Constructor

        #endregion


        #region Prop
        /// <summary>
        /// The database assigns Id on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int CredentialLevelId { get; set; }

        public int FontLevel
        {
            get { return _fontLevel; }
            set
            {
                // -1 is kept as a distinct value that yields setFontSize('none'); other values are
                // clamped, e.g. 0 or -5 become 1 and 9 becomes 6.
                if (value == -1)
                {
                    _fontLevel = -1;
                    return;
                }
                if (value < 1)
                {
                    _fontLevel = 1;
                    return;
                }
                if (value > 6)
                {
                    _fontLevel = 6;
                    return;
                }

                _fontLevel = value;
                return;
            }
        }
        /// <summary>
        /// Only 0, the unset default, reaches the null return, since the setter allows nothing else
        /// outside the cases.
        /// </summary>
        public string GetScriptForFontLevel()
        {
            switch (FontLevel)
            {
                case -1:
                    return "setFontSize('none')";
                case 1:
                    return "setFontSize('textSizeOne')";
                case 2:
                    return "setFontSize('textSizeTwo')";
                case 3:
                    return "setFontSize('textSizeThree')";
                case 4:
                    return "setFontSize('textSizeFour')";
                case 5:
                    return "setFontSize('textSizeFive')";
                case 6:
                    return "setFontSize('textSizeSix')";
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// An enum value outside the four listed ones, such as a cast integer, returns null.
        /// </summary>
        public string GetScriptForColorStyle()
        {
            switch (ColorStyle)
            {
                case EpubColorStyle.None:
                    return "setColorStyle('none')";
                case EpubColorStyle.White:
                    return "setColorStyle('branco')";
                case EpubColorStyle.Black:
                    return "setColorStyle('preto')";
                case EpubColorStyle.Sepia:
                    return "setColorStyle('sepia')";
                default:
                    break;
            }
            return null;
        }

        public string FontFamily { get; set; }
        public string GetScriptForFontFamily()
        {
            // The null-conditional ToLower makes matching case-insensitive, so "Times New Roman"
            // gives setFontName('timesnewroman'); null or unknown names give setFontName('none')
            // rather than null, unlike the other script getters.
            switch (FontFamily?.ToLower())
            {
                case "andada":
                    return "setFontName('andada')";
                case "lato":
                    return "setFontName('lato')";
                case "lora":
                    return "setFontName('lora')";
                case "raleway":
                    return "setFontName('raleway')";
                case "arial":
                    return "setFontName('arial')";
                case "helvetica":
                    return "setFontName('helvetica')";
                case "times new roman":
                    return "setFontName('timesnewroman')";
                case "courier new":
                    return "setFontName('couriernew')";
                case "verdana":
                    return "setFontName('verdana')";
                default:
                    return "setFontName('none')";
            }
        }

        public string GetBackgroundColorForColorStyle()
        {
            // None and White share the same background; an unlisted enum value gives null, so
            // callers must handle it.
            switch (ColorStyle)
            {
                case EpubColorStyle.None:
                case EpubColorStyle.White:
                    return "#FFFFFF";
                case EpubColorStyle.Black:
                    return "#000000";
                case EpubColorStyle.Sepia:
                    return "#B9AE9A";
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// Mirrors GetBackgroundColorForColorStyle, so each style pairs a text color with its
        /// background; an unlisted value also returns null here.
        /// </summary>
        public string GetFontColorForColorStyle()
        {
            switch (ColorStyle)
            {
                case EpubColorStyle.None:
                case EpubColorStyle.White:
                    return "#000000";
                case EpubColorStyle.Black:
                    return "#FFFFFF";
                case EpubColorStyle.Sepia:
                    return "#333332";
                default:
                    break;
            }
            return null;
        }

        public int ActiveHighlightColor
        {
            get { return _activeHighlightColor; }
            set
            {
                // An out-of-range value resets to 1 instead of clamping to the nearest bound, so 7
                // becomes 1, not 5.
                if (value < 1 || value > 5)
                {
                    _activeHighlightColor = 1;
                    return;
                }
                _activeHighlightColor = value;
                return;
            }
        }

        public string ReadingOrientation { get; set; }
        public EpubColorStyle ColorStyle { get; set; }
        /// <summary>
        /// A get-only property that nothing in this class assigns, so it reads false.
        /// </summary>
        public bool IsStoraged { get; }

        /// <summary>
        /// Goes index to hex to class name with the same table as GetClassForHighlightColor; since
        /// the setter keeps the index in 1 to 5, the yellow fallback is reached only if the tables
        /// fall out of step.
        /// </summary>
        public string GetScriptForHighlightColor()
        {
            string hex = GetHexForHighlightColor();
            switch (hex)
            {
                case "#FFEB6B":
                    return "highlightSelectedText('highlight-yellow')";
                case "#C0ED72":
                    return "highlightSelectedText('highlight-green')";
                case "#ADD8FF":
                    return "highlightSelectedText('highlight-blue')";
                case "#FFB0CA":
                    return "highlightSelectedText('highlight-pink')";
                case "#F02814":
                    return "highlightSelectedText('highlight-underline')";
                default:
                    break;
            }
            return "highlightSelectedText('highlight-yellow')";
        }
        /// <summary>
        /// Index 1 to 5 maps to yellow, green, blue, pink and underline colors; the final yellow
        /// return is a fallback for any other index.
        /// </summary>
        public string GetHexForHighlightColor()
        {
            switch (ActiveHighlightColor)
            {
                case 1:
                    return "#FFEB6B";
                case 2:
                    return "#C0ED72";
                case 3:
                    return "#ADD8FF";
                case 4:
                    return "#FFB0CA";
                case 5:
                    return "#F02814";
                default:
                    break;
            }
            return "#FFEB6B";
        }
        /// <summary>
        /// Matching is exact and case-sensitive, so "#c0ed72" in lowercase gets highlight-yellow
        /// rather than highlight-green, as does null or any unknown string.
        /// </summary>
        public string GetClassForHighlightColor(string hex)
        {
            switch (hex)
            {
                case "#FFEB6B":
                    return "highlight-yellow";
                case "#C0ED72":
                    return "highlight-green";
                case "#ADD8FF":
                    return "highlight-blue";
                case "#FFB0CA":
                    return "highlight-pink";
                case "#F02814":
                    return "highlight-underline";
                default:
                    break;
            }
            return "highlight-yellow";
        }
        #endregion


        #region IModelBase Implementation
        /// <summary>
        /// These attributes keep the injected services out of the table columns.
        /// </summary>
        [Ignore]
        public IRepository Repository { get; set; }
        [Ignore]
        public IRDPMessageModel MessageModel { get; set; }
        public async Task Update()
        {
            // If either service is missing, the method returns without saving or notifying.
            if (Repository != null && MessageModel != null)
            {
                // The save is awaited before the message is sent, so listeners receiving
                // Updated see a row already written.
                await Repository.Update(this);
                // The same MessageModel instance is reused on each call, so Type and Model are
                // overwritten before every Send.
                MessageModel.Type = MessageModelType.Updated;
                MessageModel.Model = this;
                MessageModel.Send();
            }
        }
        #endregion
    }
}
