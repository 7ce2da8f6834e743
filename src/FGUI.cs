/*
 * Immediate-mode GUI helpers that map a fixed virtual canvas onto the real screen. On screens
 * wider than 2.6 to 1, they draw every control twice, once in each half of the screen. ScreenCheck
 * must run before drawing in each pass, because it sets GUI.matrix and the stereo and swhalf
 * values that every wrapper reads. Each core wrapper fills a null style from the current skin,
 * then calls the matching GUI method on the given rect. In stereo it calls it again on the rect
 * shifted by StereoPosition and returns whichever copy changed the value. The overloads near the
 * end only wrap string or texture content into GUIContent and pass a null style.
 */
using UnityEngine;

public class FGUI : MonoBehaviour
{
    public static bool LOCKMOUSE = false;

	#region USER local vars
		public static int ScreenBorder = 10;
        /// <summary>
        /// The virtual canvas size that callers lay out their rects in. The values set here become
        /// the baseline on the first ScreenCheck. After that, ScreenCheck overwrites them on every
        /// call, so later assignments from outside are lost.
        /// </summary>
        public static int ScreenWidth = 1024;
        public static int ScreenHeight = 700;
        /// <summary>
        /// When false, ScreenCheck never enters stereo mode, whatever the screen's aspect ratio.
        /// </summary>
        public static bool WorkForStereo = true;
        /// <summary>
        /// When true, the baseline canvas is always stretched to fit the screen. When false, a
        /// screen larger than the baseline in both dimensions is used at scale 1 instead.
        /// </summary>
        private static bool ScaleAllResolutions = false;
        
        // these are internal used
        public static bool stereo = false;

        // these are auto set during setup
        private static int swhalf = 0;
        
        // used to track screen
        public static int winIDadd = 1000;
        /// <summary>
        /// Set by the first ScreenCheck and never cleared, so the baseline size is captured only
        /// once.
        /// </summary>
        private static bool IsInit = false;
        /// <summary>
        /// Baseline canvas size, copied from ScreenWidth and ScreenHeight on the first ScreenCheck
        /// and fixed from then on. Every later ScreenCheck falls back to it.
        /// </summary>
        public static int mScreenWidth = 0;
        public static int mScreenHeight = 0;
        public static bool EXISTS = true;

	#endregion
	
	
        #region Core GUI Functions
        /// <summary>
        /// Call this at the start of each OnGUI pass, before any wrapper. It picks the canvas size,
        /// sets GUI.matrix to scale that canvas onto the screen, and sets stereo and swhalf.
        /// Wrappers called without it use whatever matrix and stereo state the last call left
        /// behind.
        /// </summary>
        public static void ScreenCheck() 
        {	
        	if (!IsInit) {
	        	mScreenWidth = ScreenWidth;
	        	mScreenHeight = ScreenHeight;
        		IsInit = true;
        	}
            // The canvas grows to the real screen only if the screen exceeds the baseline in both
            // width and height. For example, 1920x1080 against 1024x700 gives a 1920x1080 canvas
            // at scale 1, but 1920x600 keeps 1024x700 and is stretched.
            if (Screen.width > mScreenWidth && Screen.height > mScreenHeight && !ScaleAllResolutions)
            {
                ScreenWidth = Screen.width;
                ScreenHeight = Screen.height;
            }
            else
            {
                ScreenWidth = mScreenWidth;
                ScreenHeight = mScreenHeight;
            }
            // check for stereo screens
                 
            if ((float)Screen.width / (float)Screen.height > 2.6 && WorkForStereo)
            {
                // In stereo the x scale uses half the screen width, so the whole canvas fits into
                // one half. Example: 3840x1080 has an aspect of about 3.56 and gives a 3840x1080
                // canvas with scale (0.5, 1). swhalf then becomes 3840, the canvas offset at which
                // the second copy lands in the right half.
                GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3((Screen.width / 2f) / (ScreenWidth*1f), (float)Screen.height / (ScreenHeight*1f), 1f));
                stereo = true;
                swhalf = ScreenWidth;
            }
            else
            {
                // Plain stretch with no second copy. Example: an 800x600 screen with the 1024x700
                // baseline gives scale (0.78125, about 0.857). swhalf is set here too, but
                // StereoPosition is only reached while stereo is true.
                GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3((float)Screen.width / (ScreenWidth*1f), (float)Screen.height / (ScreenHeight*1f), 1f));
                stereo = false;
                swhalf = Screen.width;
            }
        }
        
        
        // stereo 'safe' wrappers for normal GUI functions
        private static Rect StereoPosition(Rect myrect)
        {
            Rect returnposition;

            // Maps a rect to its twin in the other half by moving only x. An x below swhalf moves
            // right by swhalf, anything else moves left. For x below 2*swhalf, applying it twice
            // gives back the original: with swhalf 3840, x 100 becomes 3940 and then 100 again.
            if (myrect.x < (swhalf))
                returnposition = new Rect(myrect.x + ((swhalf)), myrect.y, myrect.width, myrect.height);
            else
                returnposition = new Rect(myrect.x - (swhalf), myrect.y, myrect.width, myrect.height);
            return returnposition;
        }


        /*
         * 
         * General GUI functions
         * 
         * */
        // TOGGLE
        public static bool Toggle(Rect myrect, bool mybool, GUIContent content, GUIStyle style)
        {
            // A null style falls back to the current skin's toggle style. GUI.skin is only usable
            // inside OnGUI, so this and every other wrapper must be called from there.
            if (style == null)
                style = GUI.skin.GetStyle("toggle");

            if (!stereo)
                return GUI.Toggle(myrect, mybool, content, style);
            else
            {
                // Both copies are drawn from the same incoming value, so only the copy that was
                // clicked returns a flipped value. The left copy is checked first, so a click on
                // either copy toggles the result once.
                bool retval1 = GUI.Toggle(myrect, mybool, content, style);
                bool retval2 = GUI.Toggle(StereoPosition(myrect), mybool, content, style);

                if (retval1 != mybool)
                    return retval1;
                else if (retval2 != mybool)
                    return retval2;
                else
                    return mybool;
            }
        }

        // BUTTON
        public static bool Button(Rect myrect, GUIContent content, GUIStyle style)
        {
            if (style == null)
                style = GUI.skin.GetStyle("button");
            // Non-stereo calls go straight to Unity and return its result unchanged.
            if (!stereo)
                return GUI.Button(myrect, content, style);
            else
            {
                bool retval1 = GUI.Button(myrect, content, style);
                bool retval2 = GUI.Button(StereoPosition(myrect), content, style);

                // A click on either copy counts as a click.
                if (retval1 == true || retval2 == true) return true;
                else
                    return false;
            }
        }

        // REPEAT BUTTON
        public static bool RepeatButton(Rect myrect, GUIContent content, GUIStyle style)
        {
            if (style == null)
                style = GUI.skin.GetStyle("button");

            if (!stereo)
                return GUI.RepeatButton(myrect, content, style);
            else
            {
                // Same rule as Button: the result is true while either copy is held.
                bool retval1 = GUI.RepeatButton(myrect, content, style);
                bool retval2 = GUI.RepeatButton(StereoPosition(myrect), content, style);

                if (retval1 == true || retval2 == true) return true;
                else
                    return false;
            }
        }


        // TOOLBAR
        public static int Toolbar(Rect myrect, int selected, GUIContent[] content, GUIStyle style)
        {
            if (style == null)
                style = GUI.skin.GetStyle("button");

            if (!stereo)
                return GUI.Toolbar(myrect, selected, content, style);
            else
            {
                int retval1 = GUI.Toolbar(myrect, selected, content, style);
                int retval2 = GUI.Toolbar(StereoPosition(myrect), selected, content, style);

                // A copy whose result differs from selected is the one that was clicked. The left
                // copy wins if both changed, and selected comes back unchanged when neither did.
                if (selected != retval1)
                    return retval1;
                else if (selected != retval2)
                    return retval2;
                else
                    return selected;
            }
        }

        // WINDOW
        public static Rect Window(int id, Rect myrect, GUI.WindowFunction windfunc, GUIContent content, GUIStyle style)
        {
            if (style == null)
                style = GUI.skin.GetStyle("window");

            // Outside stereo, id goes to Unity unchanged and no mirror window is created.
            if (!stereo)
                return GUI.Window(id, myrect, windfunc, content, style);
            else
            {
                Rect retval1 = GUI.Window(id, myrect, windfunc, content, style);
                // The mirror window gets id plus winIDadd so its id does not clash with the
                // original's. Callers must keep their own window ids out of that shifted range.
                // The same windfunc draws both windows.
                Rect retval2 = GUI.Window(id + winIDadd, StereoPosition(myrect), windfunc, content, style);
                // Shifts the mirror's returned rect back into left-half coordinates so it can be
                // compared with myrect. Example: with swhalf 3840 and myrect x 100, a drag of the
                // mirror to 3950 maps back to 110.
                retval2 = StereoPosition(retval2);

                // Rects are compared exactly. A drag on either copy changes that copy's rect, and
                // the left one wins if both moved. Callers should store the returned rect and pass
                // it in on the next frame, so both copies stay at the same place.
                if (retval1 != myrect)
                    return retval1;
                else if (retval2 != myrect)
                    return retval2;
                else
                    return myrect;

            }
        }

        /*
         *  wrappers for all GUI.Window functions, to ID stereo window functions
         */
        public static void BringWindowToFront(int ID)
        {
            // In stereo the same call also goes to the mirror window, so both copies keep the same
            // stacking order.
            if (stereo)
                GUI.BringWindowToFront(ID + winIDadd);
            GUI.BringWindowToFront(ID);
        }

        public static void BringWindowToBack(int ID)
        {
            // Same pairing as BringWindowToFront: the mirror window follows the original to the
            // back.
            if (stereo)
                GUI.BringWindowToBack(ID + winIDadd);
            GUI.BringWindowToBack(ID);
        }

        public static void FocusWindow(int ID)
        {
            // Focus is also requested for the mirror window, so the focus change applies to
            // whichever copy the user sees.
            if (stereo)
                GUI.FocusWindow(ID + winIDadd);
            GUI.FocusWindow(ID);
        }





        // SELECTION GRID
        public static int SelectionGrid(Rect myrect, int selected, GUIContent[] content, int hzcount, GUIStyle style)
        {
            if (style == null)
                style = GUI.skin.GetStyle("button");

            if (!stereo)
                return GUI.SelectionGrid(myrect, selected, content, hzcount, style);
            else
            {
                // Same merge rule as Toolbar: a copy returning an index other than selected was
                // clicked, and the left copy is checked first.
                int retval1 = GUI.SelectionGrid(myrect, selected, content, hzcount, style);
                int retval2 = GUI.SelectionGrid(StereoPosition(myrect), selected, content, hzcount, style);

                if (selected != retval1)
                    return retval1;
                else if (selected != retval2)
                    return retval2;
                else
                    return selected;
            }
        }

        // BOX
        public static void Box(Rect myrect, GUIContent content, GUIStyle style)
        {
            if (style == null)
                style = GUI.skin.GetStyle("box");

            if (!stereo)
                GUI.Box(myrect, content, style);
            else
            {
                // Box and Label draw only and return nothing, so stereo just draws the second
                // copy.
                GUI.Box(myrect, content, style);
                GUI.Box(StereoPosition(myrect), content, style);
            }
        }

        // LABEL
        public static void Label(Rect myrect, GUIContent content, GUIStyle style)
        {
            if (style == null)
                style = GUI.skin.GetStyle("label");
            if (!stereo)
                GUI.Label(myrect, content, style);
            else
            {
                GUI.Label(myrect, content, style);
                GUI.Label(StereoPosition(myrect), content, style);
            }
        }

        // DRAW Texture
        public static void DrawTexture(Rect myrect, Texture2D myTexture, ScaleMode myScaleMode, bool alphablend, float imgaspect)
        {
        	// No style is involved here, so there is no null fallback. In stereo the texture is
        	// drawn once per half.
        	if (!stereo)
                GUI.DrawTexture(myrect, myTexture, myScaleMode, alphablend, imgaspect);
            else
            {
                GUI.DrawTexture(myrect, myTexture, myScaleMode, alphablend, imgaspect);
                GUI.DrawTexture(StereoPosition(myrect), myTexture, myScaleMode, alphablend, imgaspect);
            }
        }

        // TEXTAREA
        public static string TextArea(Rect myrect, string content, int lgth, GUIStyle style)
        {
            if (style == null)
                style = GUI.skin.GetStyle("textarea");

            if (!stereo)
                return GUI.TextArea(myrect, content, lgth, style);
            else
            {
                // Strings are compared by value, so an edit in either copy is returned. Both
                // copies are drawn from the content the caller passes back, so the other copy
                // shows the edit on the next pass.
                string retval1 = GUI.TextArea(myrect, content, lgth, style);
                string retval2 = GUI.TextArea(StereoPosition(myrect), content, lgth, style);

                if (retval1 != content)
                    return retval1;
                else if (retval2 != content)
                    return retval2;
                else
                    return content;

            }
        }
        // TEXTFIELD
        public static string TextField(Rect myrect, string content, int lgth, GUIStyle style)
        {
            if (style == null)
                style = GUI.skin.GetStyle("textfield");

            if (!stereo)
                return GUI.TextField(myrect, content, lgth, style);
            else
            {
                string retval1 = GUI.TextField(myrect, content, lgth, style);
                // Same merge as TextArea. Whichever copy holds keyboard focus is the one whose
                // text can differ.
                string retval2 = GUI.TextField(StereoPosition(myrect), content, lgth, style);

                if (retval1 != content)
                    return retval1;
                else if (retval2 != content)
                    return retval2;
                else
                    return content;

            }
        }

        // PASSWORD
        public static string PasswordField(Rect myrect, string content, char mkschar, int lgth, GUIStyle style)
        {
            if (style == null)
                style = GUI.skin.GetStyle("textfield");

            if (!stereo)
                return GUI.PasswordField(myrect, content, mkschar, lgth, style);
            else
            {
                // Same merge as TextField, with mkschar passed to both copies.
                string retval1 = GUI.PasswordField(myrect, content, mkschar, lgth, style);
                string retval2 = GUI.PasswordField(StereoPosition(myrect), content, mkschar, lgth, style);

                if (retval1 != content)
                    return retval1;
                else if (retval2 != content)
                    return retval2;
                else
                    return content;
            }
        }

        // SLIDER
        public static float VerticalSlider(Rect myrect, float myval, float mymax, float mymin, GUIStyle style, GUIStyle thumbstyle)
        {
            if (style == null)
                style = GUI.skin.GetStyle("verticalslider");
            if (thumbstyle == null)
                thumbstyle = GUI.skin.GetStyle("verticalsliderthumb");

            // mymax is passed as Unity's top value and mymin as its bottom value, so the parameter
            // order is Unity's and not a min/max pair.
            if (!stereo)
                return GUI.VerticalSlider(myrect, myval, mymax, mymin, style, thumbstyle);
            else
            {
                float retval1 = GUI.VerticalSlider(myrect, myval, mymax, mymin, style, thumbstyle);
                float retval2 = GUI.VerticalSlider(StereoPosition(myrect), myval, mymax, mymin, style, thumbstyle);

                if (retval1 != myval)
                    return retval1;
                else if (retval2 != myval)
                    return retval2;
                else
                    return myval;

            }
        }

        // HORIZONTAL SLIDER
        public static float HorizontalSlider(Rect myrect, float myval, float mymax, float mymin, GUIStyle style, GUIStyle thumbstyle)
        {
            if (style == null)
                style = GUI.skin.GetStyle("horizontalslider");
            if (thumbstyle == null)
                thumbstyle = GUI.skin.GetStyle("horizontalsliderthumb");

            if (!stereo)
                return GUI.HorizontalSlider(myrect, myval, mymax, mymin, style, thumbstyle);
            else
            {
                // Here mymax is passed as the left-end value and mymin as the right-end value.
                float retval1 = GUI.HorizontalSlider(myrect, myval, mymax, mymin, style, thumbstyle);
                float retval2 = GUI.HorizontalSlider(StereoPosition(myrect), myval, mymax, mymin, style, thumbstyle);

                if (retval1 != myval)
                    return retval1;
                else if (retval2 != myval)
                    return retval2;
                else
                    return myval;

            }
        }



        // VERT SCROLLBAR
        public static float VerticalScrollbar(Rect myrect, float myval, float mysize, float mymax, float mymin, GUIStyle style)
        {
            if (style == null)
                style = GUI.skin.GetStyle("verticalscrollbar");

            if (!stereo)
                return GUI.VerticalScrollbar(myrect, myval, mysize, mymax, mymin, style);
            else
            {
                float retval1 = GUI.VerticalScrollbar(myrect, myval, mysize, mymax, mymin, style);
                float retval2 = GUI.VerticalScrollbar(StereoPosition(myrect), myval, mysize, mymax, mymin, style);

                // Float values are compared exactly: any drag that moves the thumb in one copy
                // makes that copy's value win.
                if (retval1 != myval)
                    return retval1;
                else if (retval2 != myval)
                    return retval2;
                else
                    return myval;

            }
        }

        // HORZ SCROLLBAR
        public static float HorizontalScrollbar(Rect myrect, float myval, float mysize, float mymax, float mymin, GUIStyle style)
        {
            if (style == null)
                style = GUI.skin.GetStyle("horizontalscrollbar");

            if (!stereo)
                return GUI.HorizontalScrollbar(myrect, myval, mysize, mymax, mymin, style);
            else
            {
                float retval1 = GUI.HorizontalScrollbar(myrect, myval, mysize, mymax, mymin, style);
                float retval2 = GUI.HorizontalScrollbar(StereoPosition(myrect), myval, mysize, mymax, mymin, style);

                // Same float merge as VerticalScrollbar. mysize is passed to both copies
                // unchanged.
                if (retval1 != myval)
                    return retval1;
                else if (retval2 != myval)
                    return retval2;
                else
                    return myval;

            }
        }

        /*
         * 
         * End of GUI functions
         * 
         * */
        #endregion








        // Functions related to setting up stereo and non-stereo coords 
        public static void SetUp()
        {			
            // setup graphics
            ScreenCheck();
        }
        #region overloading GUI functions for better usage options

        // TOGGLE
        public static bool Toggle(Rect myrect, bool mybool, string content)
        {
            // Builds text-only content and passes a null style, so the core Toggle picks the
            // skin's toggle style.
            return Toggle(myrect, mybool, new GUIContent(content, null, null), null);
        }

        public static bool Toggle(Rect myrect, bool mybool, Texture2D content)
        {
            // Builds image-only content for the texture, again with the default style.
            return Toggle(myrect, mybool, new GUIContent(null, content, null), null);
        }

        public static bool Toggle(Rect myrect, bool mybool, GUIContent content)
        {
            return Toggle(myrect, mybool, content, null);
        }

        public static bool Toggle(Rect myrect, bool mybool, string content, GUIStyle style)
        {
            return Toggle(myrect, mybool, new GUIContent(content, null, null), style);
        }

        public static bool Toggle(Rect myrect, bool mybool, Texture2D content, GUIStyle style)
        {
            return Toggle(myrect, mybool, new GUIContent(null, content, null), style);
        }

        // BUTTON
        public static bool Button(Rect myrect, string content)
        {
            // Like the Toggle overloads, these only wrap content and leave the merge to the core
            // Button.
            return Button(myrect, new GUIContent(content, null, null), null);
        }
        public static bool Button(Rect myrect, Texture2D content)
        {
            return Button(myrect, new GUIContent(null, content, null), null);
        }
        public static bool Button(Rect myrect, GUIContent content)
        {
            return Button(myrect, content, null);
        }
        public static bool Button(Rect myrect, string content, GUIStyle style)
        {
            return Button(myrect, new GUIContent(content, null, null), style);
        }
        public static bool Button(Rect myrect, Texture2D content, GUIStyle style)
        {
            return Button(myrect, new GUIContent(null, content, null), style);
        }
        // REPEAT BUTTON
        public static bool RepeatButton(Rect myrect, string content)
        {
            // RepeatButton overloads follow the same pattern and reach the core RepeatButton.
            return RepeatButton(myrect, new GUIContent(content, null, null), null);
        }
        public static bool RepeatButton(Rect myrect, Texture2D content)
        {
            return RepeatButton(myrect, new GUIContent(null, content, null), null);
        }
        public static bool RepeatButton(Rect myrect, GUIContent content)
        {
            return RepeatButton(myrect, content, null);
        }
        public static bool RepeatButton(Rect myrect, string content, GUIStyle style)
        {
            return RepeatButton(myrect, new GUIContent(content, null, null), style);
        }
        public static bool RepeatButton(Rect myrect, Texture2D content, GUIStyle style)
        {
            return RepeatButton(myrect, new GUIContent(null, content, null), style);
        }
        // WINDOW
        public static Rect Window(int id, Rect myrect, GUI.WindowFunction windfunc, string content)
        {
            // Window overloads wrap the title and pass a null style, so the skin's window style is
            // used.
            return Window(id, myrect, windfunc, new GUIContent(content, null, null), null);
        }
        public static Rect Window(int id, Rect myrect, GUI.WindowFunction windfunc, Texture2D content)
        {
            return Window(id, myrect, windfunc, new GUIContent(null, content, null), null);
        }
        public static Rect Window(int id, Rect myrect, GUI.WindowFunction windfunc, GUIContent content)
        {
            return Window(id, myrect, windfunc, content, null);
        }
        public static Rect Window(int id, Rect myrect, GUI.WindowFunction windfunc, string content, GUIStyle style)
        {
            return Window(id, myrect, windfunc, new GUIContent(content, null, null), style);
        }
        public static Rect Window(int id, Rect myrect, GUI.WindowFunction windfunc, Texture2D content, GUIStyle style)
        {
            return Window(id, myrect, windfunc, new GUIContent(null, content, null), style);
        }



        // TOOLBAR
        public static int Toolbar(Rect myrect, int selected, string[] content)
        {
            // Wraps each label in its own GUIContent. A null array throws on Length, and an empty
            // array is passed through as an empty toolbar.
            GUIContent[] mycontent = new GUIContent[content.Length];
            for (int a = 0; a < content.Length; a++)
            {
                mycontent[a] = new GUIContent(content[a]);
            }
            return Toolbar(myrect, selected, mycontent, null);
        }
        public static int Toolbar(Rect myrect, int selected, Texture2D[] content)
        {
            // Same wrapping, with each texture becoming one image-only entry.
            GUIContent[] mycontent = new GUIContent[content.Length];
            for (int a = 0; a < content.Length; a++)
            {
                mycontent[a] = new GUIContent(content[a]);
            }
            return Toolbar(myrect, selected, mycontent, null);
        }
        public static int Toolbar(Rect myrect, int selected, GUIContent[] content)
        {
            return Toolbar(myrect, selected, content, null);
        }
        public static int Toolbar(Rect myrect, int selected, string[] content, GUIStyle style)
        {
            GUIContent[] mycontent = new GUIContent[content.Length];
            for (int a = 0; a < content.Length; a++)
            {
                mycontent[a] = new GUIContent(content[a]);
            }
            return Toolbar(myrect, selected, mycontent, style);
        }
        public static int Toolbar(Rect myrect, int selected, Texture2D[] content, GUIStyle style)
        {
            GUIContent[] mycontent = new GUIContent[content.Length];
            for (int a = 0; a < content.Length; a++)
            {
                mycontent[a] = new GUIContent(content[a]);
            }
            return Toolbar(myrect, selected, mycontent, style);
        }




        // SELECTION GRID
        public static int SelectionGrid(Rect myrect, int selected, string[] content, int hzcount)
        {
            // Same element-by-element wrapping as the Toolbar overloads, with hzcount passed
            // through unchanged.
            GUIContent[] mycontent = new GUIContent[content.Length];
            for (int a = 0; a < content.Length; a++)
            {
                mycontent[a] = new GUIContent(content[a]);
            }
            return SelectionGrid(myrect, selected, mycontent, hzcount, null);
        }
        public static int SelectionGrid(Rect myrect, int selected, Texture2D[] content, int hzcount)
        {
            GUIContent[] mycontent = new GUIContent[content.Length];
            for (int a = 0; a < content.Length; a++)
            {
                mycontent[a] = new GUIContent(content[a]);
            }
            return SelectionGrid(myrect, selected, mycontent, hzcount, null);
        }
        public static int SelectionGrid(Rect myrect, int selected, GUIContent[] content, int hzcount)
        {
            return SelectionGrid(myrect, selected, content, hzcount, null);
        }
        public static int SelectionGrid(Rect myrect, int selected, string[] content, int hzcount, GUIStyle style)
        {
            GUIContent[] mycontent = new GUIContent[content.Length];
            for (int a = 0; a < content.Length; a++)
            {
                mycontent[a] = new GUIContent(content[a]);
            }
            return SelectionGrid(myrect, selected, mycontent, hzcount, style);
        }
        public static int SelectionGrid(Rect myrect, int selected, Texture2D[] content, int hzcount, GUIStyle style)
        {
            GUIContent[] mycontent = new GUIContent[content.Length];
            for (int a = 0; a < content.Length; a++)
            {
                mycontent[a] = new GUIContent(content[a]);
            }
            return SelectionGrid(myrect, selected, mycontent, hzcount, style);
        }

        // BOX
        public static void Box(Rect myrect, string content)
        {
            // Box overloads only wrap content; stereo drawing happens in the core Box.
            Box(myrect, new GUIContent(content, null, null), null);
        }
        public static void Box(Rect myrect, Texture2D content)
        {
            Box(myrect, new GUIContent(null, content, null), null);
        }
        public static void Box(Rect myrect, GUIContent content)
        {
            Box(myrect, content, null);
        }
        public static void Box(Rect myrect, string content, GUIStyle style)
        {
            Box(myrect, new GUIContent(content, null, null), style);
        }
        public static void Box(Rect myrect, Texture2D content, GUIStyle style)
        {
            Box(myrect, new GUIContent(null, content, null), style);
        }
        // LABEL
        public static void Label(Rect myrect, string content)
        {
            // Label overloads likewise only wrap content and defer to the core Label.
            Label(myrect, new GUIContent(content, null, null), null);
        }
        public static void Label(Rect myrect, Texture2D content)
        {
            Label(myrect, new GUIContent(null, content, null), null);
        }
        public static void Label(Rect myrect, GUIContent content)
        {
            Label(myrect, content, null);
        }
        public static void Label(Rect myrect, string content, GUIStyle style)
        {
            Label(myrect, new GUIContent(content, null, null), style);
        }
        public static void Label(Rect myrect, Texture2D content, GUIStyle style)
        {
            Label(myrect, new GUIContent(null, content, null), style);
        }
        // DRAW TEXTURE
        public static void DrawTexture(Rect myrect, Texture2D myTexture)
        {
            // Defaults are stretch-to-fill, no alpha blend and an image aspect of 0. With an
            // aspect of 0, Unity uses the texture's own aspect.
            DrawTexture(myrect, myTexture, ScaleMode.StretchToFill, false, 0.0f);
        }
        public static void DrawTexture(Rect myrect, Texture2D myTexture, ScaleMode myScaleMode)
        {
            DrawTexture(myrect, myTexture, myScaleMode, false, 0.0f);
        }
        public static void DrawTexture(Rect myrect, Texture2D myTexture, bool alphablend)
        {
            DrawTexture(myrect, myTexture, ScaleMode.StretchToFill, alphablend, 0.0f);
        }
        public static void DrawTexture(Rect myrect, Texture2D myTexture, ScaleMode myScaleMode, bool alphablend)
        {
            DrawTexture(myrect, myTexture, myScaleMode, alphablend, 0.0f);
        }
        // TEXTAREA
        public static string TextArea(Rect myrect, string content)
        {
            // -1 is passed as the length whenever no length is given. The same value is used by
            // the TextField and PasswordField overloads below.
            return TextArea(myrect, content, -1, null);
        }
        public static string TextArea(Rect myrect, string content, int lgth)
        {
            return TextArea(myrect, content, lgth, null);
        }
        public static string TextArea(Rect myrect, string content, GUIStyle style)
        {
            return TextArea(myrect, content, -1, style);
        }

        // TEXTFIELD
        public static string TextField(Rect myrect, string content)
        {
            return TextField(myrect, content, -1, null);
        }
        public static string TextField(Rect myrect, string content, int lgth)
        {
            return TextField(myrect, content, lgth, null);
        }
        public static string TextField(Rect myrect, string content, GUIStyle style)
        {
            return TextField(myrect, content, -1, style);
        }

        // PASSWORD
        public static string PasswordField(Rect myrect, string content, char mkschar)
        {
            // The mask character is required in every PasswordField overload. Only the length and
            // style can be left out.
            return PasswordField(myrect, content, mkschar, -1, null);
        }
        public static string PasswordField(Rect myrect, string content, char mkschar, int lgth)
        {
            return PasswordField(myrect, content, mkschar, lgth, null);
        }
        public static string PasswordField(Rect myrect, string content, char mkschar, GUIStyle style)
        {
            return PasswordField(myrect, content, mkschar, -1, style);
        }

        // SLIDER
        public static float VerticalSlider(Rect myrect, float myval, float mymax, float mymin)
        {
            // Both styles are null, so the core slider takes both the track style and the thumb
            // style from the skin.
            return VerticalSlider(myrect, myval, mymax, mymin, null, null);
        }
        // HORIZONTAL SLIDER
        public static float HorizontalSlider(Rect myrect, float myval, float mymax, float mymin)
        {
            return HorizontalSlider(myrect, myval, mymax, mymin, null, null);
        }



        // VERT SCROLLBAR
        public static float VerticalScrollbar(Rect myrect, float myval, float mysize, float mymax, float mymin)
        {
            // Only the style is defaulted here; value, size and both end values are passed through
            // as given.
            return VerticalScrollbar(myrect, myval, mysize, mymax, mymin, null);
        }
        // HORZ SCROLLBAR
        public static float HorizontalScrollbar(Rect myrect, float myval, float mysize, float mymax, float mymin)
        {
            return HorizontalScrollbar(myrect, myval, mysize, mymax, mymin, null);
        }
        #endregion

}
