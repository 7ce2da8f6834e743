/*
 * Supplies colour swatch styles for immediate-mode GUI and opens colour or filter picker windows,
 * along with a table of named lighting filters converted to LAB colour. Each Colorpicker's
 * constructor parses the static filter string into Leefilters, but only on first use.
 * ColorPickerDisplay must run before ShowSelector, which does nothing until GUIInit is set, while
 * NewColorPicker and NewFilterPicker open directly and record a script and method name for a
 * callback. Opening a window reserves an ID from the static WindowIDS pool shared by all pickers
 * and spawns a GameObject carrying a ColorPickerGUI that points back to the picker. CloseGui
 * releases the ID, destroys that object and either keeps or reverts the colour.
 */
using UnityEngine;
using System.Collections.Generic;

public class ColorPick : MonoBehaviour
{
    /// <summary>
    /// First ID handed out; with maxwindows at 20, AssignWindow scans IDs 101 through 120.
    /// </summary>
    public static int windowIDStart = 101;
    /// <summary>
    /// Size of the ID pool, so also the most pickers that can be open at once with a valid ID.
    /// </summary>
    public static int maxwindows = 20;
    /// <summary>
    /// IDs currently reserved, shared by every Colorpicker; AssignWindow adds to it and
    /// RemoveWindow takes from it.
    /// </summary>
    public static List<int> WindowIDS = new List<int>();

    /// <summary>
    /// One entry of the filter table; index stays a string because entries such as A204 are not
    /// numeric, and lab holds the RGB value converted by LABColor.FromColor.
    /// </summary>
    public class Filter
    {
        public string index;
        public string name;
        public LABColor lab;
    }

    /// <summary>
    /// Returns the lowest ID in the range not yet in WindowIDS and reserves it. E.g. with 101 and
    /// 102 taken, 103 is returned and added. When all 20 are taken it logs and returns -1 without
    /// reserving anything, and callers store that -1 as their windowID.
    /// </summary>
    private static int AssignWindow()
    {
        int tempid = - 1;
        for (int iter = windowIDStart; iter < windowIDStart + maxwindows; iter++)
        {
            if (WindowIDS.Contains (iter) == false)
            {
                tempid = iter;
                break;
            }
        }
        if (tempid != -1)
        {
            WindowIDS.Add (tempid);
        }
        else
        {
            Debug.Log ("You are calling to many ColorPick windows, increase maxwindows variable");
        }
        return tempid;
    }
    /// <summary>
    /// Frees an ID for reuse; removing an ID that is not in the list, such as -1, changes nothing.
    /// </summary>
    private static void RemoveWindow(int id)
    {
        WindowIDS.Remove (id);
    }

    /// <summary>
    /// State of one swatch or picker: current and original colour, window ID, the GUI object while
    /// open, and callback or filter data. isActive stops a picker from being opened again before
    /// CloseGui.
    /// </summary>
    public class Colorpicker
    {
        public int windowID;
        public int method; // 0 = display only, 1 = picker
        /// <summary>
        /// Colour being edited; ColorPickerDisplay copies it back into the caller's variable on
        /// every call.
        /// </summary>
        public Color MainColor;
        /// <summary>
        /// Snapshot taken when the picker opens, restored by CloseGui when the change is cancelled.
        /// </summary>
        public Color OrigColor;
        public GameObject ColorPickerGO;
        public ColorPickerGUI cpickerGUI;
        public bool isActive;

        /// <summary>
        /// Receiver of the callback; CloseGui invokes the method named functionref on it.
        /// </summary>
        public MonoBehaviour script;
        public string functionref;

        /// <summary>
        /// Same list object as the static Leefilters, not a copy, so changes to it affect every
        /// picker.
        /// </summary>
        public List<Filter> LeeFilters;
        public LABColor LabColor;
        public LABColor oLabColor; // orig color
        /// <summary>
        /// Each setup method sets it explicitly; only NewFilterPicker sets it true, which makes
        /// CloseGui also revert the filter fields.
        /// </summary>
        public bool matchtofilter = true;
        public string filtername = string.Empty;
        public string filterrefno = string.Empty;
        /// <summary>
        /// Filter reference and name at opening, copied back into filterrefno and filtername when
        /// the change is cancelled.
        /// </summary>
        public string oldfilterref = string.Empty;
        public string oldfiltername = string.Empty;

        /// <summary>
        /// Set by the first ColorPickerDisplay call; later calls skip setup, and ShowSelector
        /// requires it.
        /// </summary>
        public bool GUIInit;
        public Texture2D colortexture;
        public Texture2D alpha;
        public GUIStyle galpha;
        public GUIStyle colorbox;
        public float width;
        public float height;
        /// <summary>
        /// Margins in the order x left, y right, z top, w bottom, floored to whole pixels by
        /// ColorProps.
        /// </summary>
        public Vector4 padding;

        /// <summary>
        /// Fills the shared filter table on first construction only; hasinit stops later pickers
        /// from appending it again.
        /// </summary>
        public Colorpicker()
        {
            if (hasinit == false)
            {
                init ();
            }
        }

        /// <summary>
        /// Builds the swatch style over a 1 by 1 texture and a 2 pixel high alpha bar over a 256 by
        /// 1 texture, both sized from width, height and padding, so those and MainColor must be set
        /// before it runs.
        /// </summary>
        public void ColorProps()
        {
            colortexture = new Texture2D(1, 1, TextureFormat.RGB24, false);
            colorbox = new GUIStyle();
            colorbox.normal.background = colortexture;
            colorbox.fixedWidth = width;
            colorbox.fixedHeight = height;
            colorbox.margin.left = Mathf.FloorToInt(padding.x);
            colorbox.margin.right = Mathf.FloorToInt(padding.y);
            colorbox.margin.top = Mathf.FloorToInt(padding.z);
            colorbox.margin.bottom = Mathf.FloorToInt(padding.w);

            alpha = new Texture2D(256, 1, TextureFormat.RGB24, false);
            galpha = new GUIStyle ();
            galpha.normal.background = alpha;
            galpha.fixedWidth = width;
            galpha.fixedHeight = 2;
            galpha.margin.left = Mathf.FloorToInt(padding.x);
            galpha.margin.right = Mathf.FloorToInt(padding.y);
            galpha.margin.top = Mathf.FloorToInt(padding.z);
            galpha.margin.bottom = Mathf.FloorToInt(padding.w);

            // Pixels below 255 times the alpha turn white and the rest black. E.g. alpha 0.5 gives
            // 127.5, so pixels 0 to 127 are white and 128 to 255 black; alpha 0 makes the whole
            // bar black.
            for (int iter = 0; iter < 256; iter++)
            {
                if (iter < 255f * MainColor.a)
                {
                    alpha.SetPixel(iter, 0, Color.white);
                }
                else
                {
                    alpha.SetPixel(iter, 0, Color.black);
                }
            }
            // SetPixel changes only the CPU copy; Apply uploads it so the GUI draws the new
            // pixels.
            alpha.Apply();
        }

        /// <summary>
        /// Repaints the swatch texture with MainColor; ColorPickerDisplay calls it on every pass
        /// and CloseGui calls it after a revert.
        /// </summary>
        public void SetColor()
        {
            colortexture.SetPixel(1, 1, MainColor);
            colortexture.Apply();
        }

        // show colour method
        // usercolor is desired color
        // _width is width of colour bar
        // _height is height of colour bar
        // _padding = padding around color bar
        // _galpha = the alpha scale
        public GUIStyle ColorPickerDisplay(ref Color usercolor, float _width, float _height, Vector4 _padding, ref GUIStyle _galpha)
        {
            // Setup runs once per picker, so sizes and padding passed on later calls are ignored.
            // MainColor is assigned before ColorProps because the alpha bar is drawn from its
            // alpha. Records method 0, display with alpha bar.
            if (GUIInit == false)
            {
                method = 0;
                width = _width;
                height = _height;
                padding = _padding;

                MainColor = usercolor;
                ColorProps();
                matchtofilter = false;
                MainColor = usercolor;
                OrigColor = new Color(usercolor.r,usercolor.g,usercolor.b,usercolor.a);
                GUIInit = true;
            }
            // Writes the picker's colour back through the ref, so changes made in the picker
            // window reach the caller on its next GUI pass and override whatever it passed in.
            usercolor = MainColor;
            // Hands the alpha bar style to the caller to draw.
            _galpha = galpha;
            SetColor();
            return colorbox;
        }
        /// <summary>
        /// Same as the overload above but without the alpha bar style, and records method 2;
        /// CloseGui treats methods 0 and 2 alike.
        /// </summary>
        public GUIStyle ColorPickerDisplay(ref Color usercolor, float _width, float _height, Vector4 _padding)
        {
            if (GUIInit == false)
            {
                method = 2;
                width = _width;
                height = _height;
                padding = _padding;

                MainColor = usercolor;
                ColorProps();
                matchtofilter = false;
                MainColor = usercolor;
                OrigColor = new Color(usercolor.r, usercolor.g, usercolor.b, usercolor.a);
                GUIInit = true;
            }
            usercolor = MainColor;
            SetColor();
            return colorbox;
        }

        /// <summary>
        /// Opens the picker window for a swatch set up by ColorPickerDisplay; does nothing before
        /// setup or while already open. OrigColor is refreshed so cancelling returns to the colour
        /// shown at opening.
        /// </summary>
        public void ShowSelector()
        {
            if (GUIInit == true && isActive == false)
            {
                windowID = AssignWindow ();
                OrigColor = MainColor;
                ColorPickerGO = new GameObject ("ColorPickGUI");
                // The new component receives this picker as CP, its link back to the shared state.
                cpickerGUI = ColorPickerGO.AddComponent ("ColorPickerGUI") as ColorPickerGUI;
                cpickerGUI.CP = this;
                isActive = true;
            }
        }
        /// <summary>
        /// Opens a standalone picker without display setup; on close the method named
        /// returnfunction is invoked on _refscript, which can then read MainColor from this picker.
        /// </summary>
        public void NewColorPicker(Color _current, MonoBehaviour _refscript, string returnfunction)
        {
            if (isActive == false)
            {
                windowID = AssignWindow ();
                method = 1;
                matchtofilter = false;
                MainColor = _current;
                OrigColor = _current;
                script = _refscript;
                functionref = returnfunction;
                ColorPickerGO = new GameObject ("ColorPickGUI");
                cpickerGUI = ColorPickerGO.AddComponent ("ColorPickerGUI") as ColorPickerGUI;
                cpickerGUI.CP = this;
                isActive = true;
            }
        }
        /// <summary>
        /// Like NewColorPicker but in filter mode: the previous filter reference, name and LAB
        /// colour are kept so that a cancelled close can restore them, and the shared filter table
        /// is exposed as LeeFilters.
        /// </summary>
        public void NewFilterPicker(Color _current, MonoBehaviour _refscript, string returnfunction, string ofilterref, string ofiltername, LABColor olab)
        {
            if (isActive == false)
            {
                windowID = AssignWindow ();
                method = 1;
                matchtofilter = true;
                LabColor = olab;
                oLabColor = olab;
                oldfilterref = ofilterref;
                oldfiltername = ofiltername;
                LeeFilters = Leefilters;
                MainColor = _current;
                OrigColor = _current;
                script = _refscript;
                functionref = returnfunction;
                ColorPickerGO = new GameObject ("ColorPickGUI");
                cpickerGUI = ColorPickerGO.AddComponent ("ColorPickerGUI") as ColorPickerGUI;
                cpickerGUI.CP = this;
                isActive = true;
            }
        }
        /// <summary>
        /// Releases the window ID first so another picker can reuse it, then reverts the colour
        /// when newcolor is false and destroys the GUI object. On an already closed picker only the
        /// asset unload runs.
        /// </summary>
        public void CloseGui(bool newcolor)
        {
            if (isActive == true)
            {
                RemoveWindow (windowID);
                if (method == 0 || method == 2)
                {
                    if (newcolor == false) // restore original   
                    {
                        MainColor = OrigColor;
                        SetColor();
                    }
                    // Display modes have no callback; the caller picks up the restored colour
                    // through its next ColorPickerDisplay call.
                    Destroy (ColorPickerGO);
                    isActive = false;
                }
                else
                { 
                    if (newcolor == false)  // do not return new setting but revert orig
                    {
                        MainColor = OrigColor;
                        if (matchtofilter)
                        {
                            filterrefno = oldfilterref;
                            filtername = oldfiltername;
                            LabColor = oLabColor;
                        }
                    }
                    Destroy (ColorPickerGO);
                    isActive = false;
                    // The callback runs whether or not the change was kept, so the receiver sees
                    // either the new or the restored values. Invoke finds the method by name, so
                    // functionref must name a method on script.
                    script.Invoke (functionref, 0); // callback script with function reference to return value
                }
            }
            // Runs on every call, even when the picker was already closed, to free assets that
            // nothing references any more.
            Resources.UnloadUnusedAssets();
        }
    }

    /// <summary>
    /// Filter table as one comma-separated string in groups of five fields: index, name, then red,
    /// green and blue on a 0 to 255 scale. Names must not contain commas and the field count must
    /// stay a multiple of five, or init misreads the groups.
    /// </summary>
    private static string filterinfo="Open,White,255,255,255,2,Rose Pink,255,120,220,3,Lavender Tint,250,240,250,4,Medium Bastard Amber,255,200,180,7,Pale Yellow,250,250,210,8,Dark Salmon,252,155,128,9,Pale Amber Gold,252,215,179,10,Medium Yellow,255,255,0,13,Straw Tint,252,216,155,15,Deep Straw,255,205,0,17,Surprise Peach,230,140,100,19,Fire,255,70,0,20,Medium Amber,255,190,85,21,Gold Amber,255,140,50,22,Dark Amber,255,105,0,24,Scarlet,255,90,100,25,Sunset Red,255,110,70,26,Bright Red,230,0,60,27,Medium Red,200,0,60,29,Plasa Red,225,0,60,35,Light Pink,255,200,210,36,Medium Pink,255,160,185,39,Pink Carnation,255,190,225,46,Dark Magenta,220,0,90,48,Rose Purple,230,110,175,49,Medium Purple,190,0,145,52,Light Lavender,230,170,250,53,Paler Lavender,230,230,250,58,Lavender,180,110,240,61,Mist Blue,220,245,255,63,Pale Blue,210,245,255,68,Sky Blue,70,180,240,71,Tokyo Blue,0,0,180,75,Evening Blue,100,160,240,79,Just Blue,60,140,210,85,Deeper Blue,0,110,185,88,Lime Green,220,255,100,89,Moss Green,90,220,90,90,Dark Yellow Green,0,190,0,100,Spring Yellow,245,255,0,101,Yellow,255,245,0,102,Light Amber,255,220,95,103,Straw,252,234,204,104,Deep Amber,255,220,0,105,Orange,255,160,0,106,Primary Red,240,0,50,107,Light Rose,255,165,175,108,English Rose,252,190,169,109,Light Salmon,255,178,175,110,Middle Rose,255,180,200,111,Dark Pink,255,140,190,113,Magenta,255,0,100,115,Peacock Blue,0,235,200,116,Medium Blue-Green,0,200,185,117,Steel Blue,180,250,245,118,Light Blue,0,225,235,119,Dark Blue,0,120,200,120,Deep Blue,0,95,190,121,Lee Green,180,255,100,122,Fern Green,120,250,110,124,Dark Green,0,220,120,126,Mauve,190,0,155,127,Smokey Pink,225,98,115,128,Bright Pink,255,80,180,130,Clear,255,255,255,131,Marine Blue,100,250,210,132,Medium Blue,0,160,220,134,Golden Amber,250,168,115,135,Deep Golden Amber,255,95,0,136,Pale Lavender,240,190,230,137,Special Lavender,200,180,230,138,Pale Green,220,255,160,139,Primary Green,75,195,0,140,Summer Blue,135,240,235,141,Bright Blue,0,210,230,142,Pale Violet,170,170,240,143,Pale Navy Blue,100,190,210,144,No Colour Blue,90,225,230,147,Apricot,252,185,140,148,Bright Rose,255,80,125,151,Gold Tint,255,205,195,152,Pale Gold,255,210,193,153,Pale Salmon,255,200,200,154,Pale Rose,255,213,207,156,Chocolate,225,180,140,157,Pink,255,146,163,158,Deep Orange,255,135,0,159,No Colour Straw,255,250,235,161,Slate Blue,125,210,245,162,Bastard Amber,252,222,216,164,Flame Red,255,50,0,165,Daylight Blue,90,200,235,166,Pale Red,255,115,135,169,Lilac Tint,250,220,240,170,Deep Lavender,230,170,220,172,Lagoon Blue,0,220,220,174,Dark Steel Blue,175,225,250,176,Loving Amber,255,170,160,179,Chrome Orange,255,190,0,180,Dark Lavender,160,100,230,181,Congo Blue,80,0,170,182,Light Red,245,0,0,183,Moonlight Blue,0,215,227,184,Cosmetic Peach,240,225,215,185,Cosmetic Burgundy,240,220,210,186,Cosmetic Silver Rose,248,220,221,187,Cosmetic Rouge,245,228,215,188,Cosmetic Highlight,255,235,215,189,Cosmetic Silver Moss,238,237,216,190,Cosmetic Emerald,233,238,228,191,Cosmetic Aqua Blue,233,238,238,192,Flesh Pink,255,140,180,193,Rosy Amber,255,150,155,194,Surprise Pink,190,140,240,195,Zenith Blue,0,110,210,196,True Blue,120,210,230,197,Alice Blue,130,170,230,198,Palace Blue,100,120,200,199,Regal Blue,100,100,230,200,Double C.T.Blue,145,190,245,201,Full C.T.Blue,195,225,250,202,Half C.T.Blue,215,240,255,203,Qtr C.T.Blue,235,252,255,204,Full C.T.Orange,250,195,135,205,Half C.T.Orange,252,217,177,206,Qtr C.T.Orange,252,234,214,207,Full C.T.Orange + .3ND,240,180,107,208,Full C.T.Orange + .6ND,230,165,80,209,0.3ND,200,200,200,210,0.6ND,165,165,165,211,0.9ND,130,130,130,212,L.C.T.Yellow,255,250,215,213,White Flame Green,230,252,220,217,Blue Diffusion,200,190,180,218,Eighth C.T.Blue,245,255,255,219,Fluorescent Green,155,220,175,221,Blue Frost,220,195,180,223,Eighth C.T.O.,255,243,232,224,Daylight Blue Frost,150,160,190,225,Lee N.D. Frost,180,160,140,226,Lee U.V.,255,255,250,230,Super Corr.L.C.T.Yellow,220,190,140,232,S.Cor WF.Grn to Tungsten,237,190,131,236,H.M.I. (to Tungsten),250,199,149,237,C.I.D. (to Tungsten),252,178,146,238,C.S.I. (to Tungsten),245,185,170,239,Polariser,205,205,205,241,Lee Fluorescent 5700K,170,220,195,242,Lee Fluorescent 4300K,185,230,185,243,Lee Fluorescent 3600K,205,245,175,244,Plus Green,230,250,190,245,Half Plus Green,240,252,210,246,Quarter Plus Green,245,255,230,247,Lee Minus Green,250,195,215,248,Half Minus Green,255,226,228,249,Quarter Minus Green,255,236,240,269,Lee Heat Shield,255,255,255,270,Lee Scrim,190,190,190,275,Black Scrim,190,190,190,278,Eighth Plus Green,243,255,243,279,Eighth Minus Green,255,243,247,281,Three Quarter C.T.Blue,205,230,250,285,3/4 CT Orange,252,205,148,298,0.15ND,230,230,230,299,1.2ND,95,95,95,322,Soft Green,65,245,190,323,Jade,0,225,170,325,Mallard Green,0,180,140,327,Forest Green,0,140,80,328,Follies Pink,255,100,200,332,Special Rose Pink,255,55,135,341,Plum,230,150,180,343,Special Medium Lavender,140,0,210,344,Violet,180,170,220,345,Fuchsia Pink,205,110,215,352,Glacier Blue,90,200,225,353,Lighter Blue,97,232,227,354,Special Steel Blue,0,240,215,363,Special Medium Blue,0,110,195,366,Cornflower,170,210,240,441,Full C.T. Straw,250,192,132,442,Half C.T. Straw,252,220,173,443,Qtr C.T. Straw,252,239,219,444,Eighth C.T. Straw,250,243,232,700,Perfect Lavender,125,0,205,701,Provence,180,90,220,702,Special Pale Lavender,230,210,240,703,Cold Lavender,210,130,220,704,Lily,240,170,250,705,Lily Frost,240,170,250,706,King Fal Lavender,110,70,200,707,Ultimate Violet,100,0,180,708,Cool Lavender,220,235,250,709,Electric Lilac,200,200,250,710,Spir Special Blue,140,160,240,711,Cold Blue,170,190,220,712,Bedford Blue,160,190,240,713,J.Winter Blue,0,60,160,714,Elysian Blue,90,145,210,715,Cabana Blue,60,110,220,716,Mikkel Blue,0,100,210,717,Shanklin Frost,195,225,250,718,Half Shanklin Frost,212,237,250,719,Colour Wash Blue,155,195,240,720,Durham Daylight Blue,195,225,250,721,Berry Blue,0,130,220,722,Bray Blue,0,140,210,723,Virgn Blue,80,130,220,724,Ocean Blue,105,225,235,725,Old Steel Blue,190,242,243,727,QFD Blue,0,165,180,728,Steel Green,200,235,210,729,Scuba Blue,0,175,170,730,Liberty Blue,220,255,230,731,Dirty Ice,225,250,215,733,Damp Squib,235,247,207,735,Velvet Green,0,190,120,736,Twickenham Green,0,170,0,738,JAS Green,170,255,0,740,Aurora Borealis Green,90,110,0,741,Mustard Yellow,110,100,0,742,Bram Brown,225,155,80,744,Dirty White,248,200,130,746,Brown,110,60,0,747,Easy White,245,185,159,748,Seedy Pink,233,103,133,749,Hampshire Rose,252,211,205,763,Durham Frost,252,240,210,764,Wheat,252,230,180,765,Sun Colour Straw,255,229,145,767,LEE Yellow,255,230,0,768,Oklahoma Yellow,255,198,0,770,Burnt Yellow,255,180,0,773,Cardbox Amber,252,197,178,774,Soft Amber Key 1,252,210,190,775,Soft Amber Key 2,252,198,165,776,Nectarine,252,190,155,777,Rust,245,130,0,778,Millennium Gold,255,118,0,779,Bastard Pink,252,152,133,780,AS Golden Amber,255,111,0,781,Terry Red,255,80,0,787,Marius Red,185,0,60,789,Blood Red,170,60,50,790,Moroccan Pink,255,180,165,791,Moroccan Frost,245,185,170,793,Vanity Fair,255,60,160,794,Pretty 'n Pink,255,175,220,795,Magical Magenta,250,70,200,797,Deep Purple,175,0,150,798,Chrysalis Pink,160,0,190,799,Special KH Lavender,60,0,180,A204,Full C.T.O. Acrylic Panel,247,192,132,A205,Half C.T.O. Acrylic Panel,250,215,175,A207,Full C.T.O. + 0.3ND Acrylic Panel,243,183,110,A208, Full C.T.O. + 0.6ND Acrylic Panel,231,166,81,A209,0.3ND Acrylic Panel,205,205,205,A210,0.6ND Acrylic Panel,170,170,170,A211,0.9ND Acrylic Panel,135,135,135";

    /// <summary>
    /// Set only after the whole table has been parsed.
    /// </summary>
    public static bool hasinit = false;

    /// <summary>
    /// Shared by all pickers and filled once by init.
    /// </summary>
    public static List<Filter> Leefilters = new List<Filter>();

    /// <summary>
    /// Parses filterinfo into Leefilters, reading five fields per entry.
    /// </summary>
    private static void init()
    {
        int iter;
        // Channels run 0 to 255, so 255 becomes 1.
        float scale = 1 / 255.0f;
        // Splits on commas only; stray spaces, such as the one before an acrylic panel name, are
        // removed by the Trim calls below.
        string[] split = filterinfo.Split(",".ToCharArray());
        for (iter = 0; iter < split.Length; iter += 5)
        {
            Filter _f = new Filter ();
            _f.index = split [iter].Trim();
            _f.name = split [iter + 1].Trim();
            // Channels are scaled to 0 to 1 with full alpha before conversion to LAB. E.g. 255,
            // 120, 220 becomes about 1, 0.471, 0.863. int.Parse throws if a channel field is not a
            // number.
            _f.lab = LABColor.FromColor (new Color (scale * int.Parse (split [iter + 2].Trim ()), scale * int.Parse (split [iter + 3].Trim ()), scale * int.Parse (split [iter + 4].Trim ()),1));
            Leefilters.Add (_f);
        }
        hasinit = true;
    }
}
