/*
 * Converts a folder name between per-layout spellings and one shared set of canonical names, with
 * the layout chosen by MainWindow's layoutIndex field. GetLocalizedFolderName handles each layout
 * with two else-if chains. The first chain rewrites the caller's ref string to a canonical name
 * when the string ends with one of that layout's entries. The second chain turns a name ending
 * with a canonical entry back into the layout's entry and returns it. The nine canonical IDs,
 * 25786 through 25944, are the same in layouts 1 to 8, so only the layout column differs from
 * branch to branch, and every string is fetched from StringDecoder.Decode by numeric ID.
 */
namespace PSTConverterWizard
{
    using Localization;
    using System.Windows.Forms;
    public partial class MainWindow : Form
    {
        /// <summary>
        /// Returns the layout-specific folder name for a name whose ending matches a known folder.
        /// It returns an empty string when nothing matches or when layoutIndex is outside 1 to 8.
        /// Because name is passed by ref, a match in a first chain replaces the caller's whole
        /// string with the canonical name, not just its ending, so any text before the matched
        /// ending is lost to the caller. A null name throws NullReferenceException at the first
        /// EndsWith call in any of the eight branches. Other layoutIndex values return without
        /// touching name.
        /// </summary>
        private string GetLocalizedFolderName(ref string name)
        {
            // Stays empty unless a second-chain test succeeds, so an unmatched name yields
            // string.Empty rather than null, and callers can test the result for emptiness.
            string result = string.Empty;
            // Each layoutIndex value from 1 to 8 selects one self-contained branch. Zero, negative
            // numbers and values above 8 fall past every test and return the empty result with
            // name unchanged.
            if (layoutIndex == 1)
            {
                // Compares the untouched name against this layout's entries with EndsWith, with no
                // case folding, so an ending that differs only in letter case is not rewritten
                // here. Tests run top to bottom and the first match wins, so if one entry were a
                // suffix of a later one, the later test could never be reached. At most one
                // assignment happens per call.
                if (name.EndsWith(StringDecoder.Decode(19623)))
                    name = StringDecoder.Decode(25786);
                else if (name.EndsWith(StringDecoder.Decode(19658)))
                    name = StringDecoder.Decode(25813);
                else if (name.EndsWith(StringDecoder.Decode(19679)))
                    name = StringDecoder.Decode(25824);
                else if (name.EndsWith(StringDecoder.Decode(19702)))
                    name = StringDecoder.Decode(25837);
                else if (name.EndsWith(StringDecoder.Decode(19721)))
                    name = StringDecoder.Decode(25850);
                else if (name.EndsWith(StringDecoder.Decode(19765)))
                    name = StringDecoder.Decode(25871);
                else if (name.EndsWith(StringDecoder.Decode(19752)))
                    name = StringDecoder.Decode(25888);
                else if (name.EndsWith(StringDecoder.Decode(25905)))
                    name = StringDecoder.Decode(25916);
                else if (name.EndsWith(StringDecoder.Decode(25927)))
                    name = StringDecoder.Decode(25944);
                // Lowercases the possibly rewritten name and checks it against the canonical IDs
                // in fixed order. When the first chain has just set name to a canonical value,
                // this lands on the mirrored entry, provided that value still matches after
                // ToLower, so a layout name round-trips to itself. A name that already ends with a
                // canonical value skips the rewrite and still gets the layout spelling here.
                // Example: a name ending with Decode(19658) becomes Decode(25813), then the second
                // test sets result to Decode(19658).
                if (name.ToLower().EndsWith(StringDecoder.Decode(25786)))
                    result = StringDecoder.Decode(19623);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25813)))
                    result = StringDecoder.Decode(19658);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25824)))
                    result = StringDecoder.Decode(19679);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25837)))
                    result = StringDecoder.Decode(19702);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25850)) || name.ToLower().EndsWith(StringDecoder.Decode(25955)))
                    result = StringDecoder.Decode(19721);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25871)))
                    result = StringDecoder.Decode(19765);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25888)))
                    result = StringDecoder.Decode(19752);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25916)))
                    result = StringDecoder.Decode(25905);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25944)))
                    result = StringDecoder.Decode(25927);
            }
            else if (layoutIndex == 2)
            {
                // Uses the same pattern with layout-2 IDs. Adding a folder means adding one line
                // to this chain and a mirrored line to the next chain, both using the same
                // canonical ID. If only the line here is added, name is rewritten but the method
                // returns empty.
                if (name.EndsWith(StringDecoder.Decode(19796)))
                    name = StringDecoder.Decode(25786);
                else if (name.EndsWith(StringDecoder.Decode(19833)))
                    name = StringDecoder.Decode(25813);
                else if (name.EndsWith(StringDecoder.Decode(19870)))
                    name = StringDecoder.Decode(25824);
                else if (name.EndsWith(StringDecoder.Decode(19897)))
                    name = StringDecoder.Decode(25837);
                else if (name.EndsWith(StringDecoder.Decode(25964)))
                    name = StringDecoder.Decode(25850);
                else if (name.EndsWith(StringDecoder.Decode(11643)))
                    name = StringDecoder.Decode(25871);
                else if (name.EndsWith(StringDecoder.Decode(19918)))
                    name = StringDecoder.Decode(25888);
                else if (name.EndsWith(StringDecoder.Decode(25997)))
                    name = StringDecoder.Decode(25916);
                else if (name.EndsWith(StringDecoder.Decode(26010)))
                    name = StringDecoder.Decode(25944);
                // The fifth test accepts an ending of either canonical 25850 or ID 25955 and maps
                // both to the same layout entry, Decode(25964). ID 25955 never appears in any
                // first chain, so it is only reached when the caller's name already ends with it.
                if (name.ToLower().EndsWith(StringDecoder.Decode(25786)))
                    result = StringDecoder.Decode(19796);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25813)))
                    result = StringDecoder.Decode(19833);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25824)))
                    result = StringDecoder.Decode(19870);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25837)))
                    result = StringDecoder.Decode(19897);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25850)) || name.ToLower().EndsWith(StringDecoder.Decode(25955)))
                    result = StringDecoder.Decode(25964);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25871)))
                    result = StringDecoder.Decode(11643);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25888)))
                    result = StringDecoder.Decode(19918);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25916)))
                    result = StringDecoder.Decode(25997);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25944)))
                    result = StringDecoder.Decode(26010);
            }
            else if (layoutIndex == 3)
            {
                // Layout 3's entry for canonical 25888 is Decode(20037). Layouts 5 and 6 use the
                // same ID for that canonical name, so changing what 20037 decodes to alters three
                // layouts at once.
                if (name.EndsWith(StringDecoder.Decode(26021)))
                    name = StringDecoder.Decode(25786);
                else if (name.EndsWith(StringDecoder.Decode(19974)))
                    name = StringDecoder.Decode(25813);
                else if (name.EndsWith(StringDecoder.Decode(19997)))
                    name = StringDecoder.Decode(25824);
                else if (name.EndsWith(StringDecoder.Decode(20020)))
                    name = StringDecoder.Decode(25837);
                else if (name.EndsWith(StringDecoder.Decode(26058)))
                    name = StringDecoder.Decode(25850);
                else if (name.EndsWith(StringDecoder.Decode(20054)))
                    name = StringDecoder.Decode(25871);
                else if (name.EndsWith(StringDecoder.Decode(20037)))
                    name = StringDecoder.Decode(25888);
                else if (name.EndsWith(StringDecoder.Decode(26095)))
                    name = StringDecoder.Decode(25916);
                else if (name.EndsWith(StringDecoder.Decode(26112)))
                    name = StringDecoder.Decode(25944);
                // Mirrors the chain above, position for position: each result ID equals the ID
                // tested at the same position there. For example, canonical 25837 returns
                // Decode(20020), the same ID that was rewritten to 25837.
                if (name.ToLower().EndsWith(StringDecoder.Decode(25786)))
                    result = StringDecoder.Decode(26021);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25813)))
                    result = StringDecoder.Decode(19974);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25824)))
                    result = StringDecoder.Decode(19997);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25837)))
                    result = StringDecoder.Decode(20020);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25850)) || name.ToLower().EndsWith(StringDecoder.Decode(25955)))
                    result = StringDecoder.Decode(26058);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25871)))
                    result = StringDecoder.Decode(20054);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25888)))
                    result = StringDecoder.Decode(20037);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25916)))
                    result = StringDecoder.Decode(26095);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25944)))
                    result = StringDecoder.Decode(26112);
            }
            else if (layoutIndex == 4)
            {
                // Layout 4's entry for canonical 25888, Decode(20201), is also layout 7's entry
                // for that folder, so the two layouts rewrite and return identically for it.
                if (name.EndsWith(StringDecoder.Decode(20071)))
                    name = StringDecoder.Decode(25786);
                else if (name.EndsWith(StringDecoder.Decode(20112)))
                    name = StringDecoder.Decode(25813);
                else if (name.EndsWith(StringDecoder.Decode(20149)))
                    name = StringDecoder.Decode(25824);
                else if (name.EndsWith(StringDecoder.Decode(20184)))
                    name = StringDecoder.Decode(25837);
                else if (name.EndsWith(StringDecoder.Decode(26127)))
                    name = StringDecoder.Decode(25850);
                else if (name.EndsWith(StringDecoder.Decode(20222)))
                    name = StringDecoder.Decode(25871);
                else if (name.EndsWith(StringDecoder.Decode(20201)))
                    name = StringDecoder.Decode(25888);
                else if (name.EndsWith(StringDecoder.Decode(26164)))
                    name = StringDecoder.Decode(25916);
                else if (name.EndsWith(StringDecoder.Decode(26177)))
                    name = StringDecoder.Decode(25944);
                // Worked trace for this layout: a name ending with Decode(20149) is first
                // rewritten to Decode(25824), then the third test here matches and result becomes
                // Decode(20149), while the caller's name now holds Decode(25824).
                if (name.ToLower().EndsWith(StringDecoder.Decode(25786)))
                    result = StringDecoder.Decode(20071);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25813)))
                    result = StringDecoder.Decode(20112);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25824)))
                    result = StringDecoder.Decode(20149);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25837)))
                    result = StringDecoder.Decode(20184);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25850)) || name.ToLower().EndsWith(StringDecoder.Decode(25955)))
                    result = StringDecoder.Decode(26127);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25871)))
                    result = StringDecoder.Decode(20222);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25888)))
                    result = StringDecoder.Decode(20201);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25916)))
                    result = StringDecoder.Decode(26164);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25944)))
                    result = StringDecoder.Decode(26177);
            }
            else if (layoutIndex == 5)
            {
                // Layout 5's entries for canonical 25871 and 25888, Decode(20303) and
                // Decode(20037), are identical to layout 6's. For those two folders, layouts 5 and
                // 6 give the same rewrite and the same result.
                if (name.EndsWith(StringDecoder.Decode(20241)))
                    name = StringDecoder.Decode(25786);
                else if (name.EndsWith(StringDecoder.Decode(20264)))
                    name = StringDecoder.Decode(25813);
                else if (name.EndsWith(StringDecoder.Decode(20277)))
                    name = StringDecoder.Decode(25824);
                else if (name.EndsWith(StringDecoder.Decode(20290)))
                    name = StringDecoder.Decode(25837);
                else if (name.EndsWith(StringDecoder.Decode(26188)))
                    name = StringDecoder.Decode(25850);
                else if (name.EndsWith(StringDecoder.Decode(20303)))
                    name = StringDecoder.Decode(25871);
                else if (name.EndsWith(StringDecoder.Decode(20037)))
                    name = StringDecoder.Decode(25888);
                else if (name.EndsWith(StringDecoder.Decode(26203)))
                    name = StringDecoder.Decode(25916);
                else if (name.EndsWith(StringDecoder.Decode(26222)))
                    name = StringDecoder.Decode(25944);
                // If the first chain rewrote nothing and the name ends with none of the canonical
                // values, every test here fails. An ordinary folder name therefore returns empty
                // and reaches the caller unchanged.
                if (name.ToLower().EndsWith(StringDecoder.Decode(25786)))
                    result = StringDecoder.Decode(20241);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25813)))
                    result = StringDecoder.Decode(20264);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25824)))
                    result = StringDecoder.Decode(20277);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25837)))
                    result = StringDecoder.Decode(20290);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25850)) || name.ToLower().EndsWith(StringDecoder.Decode(25955)))
                    result = StringDecoder.Decode(26188);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25871)))
                    result = StringDecoder.Decode(20303);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25888)))
                    result = StringDecoder.Decode(20037);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25916)))
                    result = StringDecoder.Decode(26203);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25944)))
                    result = StringDecoder.Decode(26222);
            }
            else if (layoutIndex == 6)
            {
                // As in every branch, the rewrite above compares without case folding while the
                // lookup below compares after ToLower. A name whose ending differs from a layout
                // entry only in letter case skips the rewrite, and it resolves only if its
                // lowercased form also ends with a canonical value.
                if (name.EndsWith(StringDecoder.Decode(20322)))
                    name = StringDecoder.Decode(25786);
                else if (name.EndsWith(StringDecoder.Decode(20359)))
                    name = StringDecoder.Decode(25813);
                else if (name.EndsWith(StringDecoder.Decode(20374)))
                    name = StringDecoder.Decode(25824);
                else if (name.EndsWith(StringDecoder.Decode(20387)))
                    name = StringDecoder.Decode(25837);
                else if (name.EndsWith(StringDecoder.Decode(26247)))
                    name = StringDecoder.Decode(25850);
                else if (name.EndsWith(StringDecoder.Decode(20303)))
                    name = StringDecoder.Decode(25871);
                else if (name.EndsWith(StringDecoder.Decode(20037)))
                    name = StringDecoder.Decode(25888);
                else if (name.EndsWith(StringDecoder.Decode(26280)))
                    name = StringDecoder.Decode(25916);
                else if (name.EndsWith(StringDecoder.Decode(26297)))
                    name = StringDecoder.Decode(25944);
                // ToLower is called anew in each test of this chain. An unmatched name is
                // lowercased ten times: nine tests, one of which checks two endings.
                // String.ToLower() and String.EndsWith(string) both follow the current culture, so
                // matching can vary with the thread's culture settings.
                if (name.ToLower().EndsWith(StringDecoder.Decode(25786)))
                    result = StringDecoder.Decode(20322);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25813)))
                    result = StringDecoder.Decode(20359);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25824)))
                    result = StringDecoder.Decode(20374);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25837)))
                    result = StringDecoder.Decode(20387);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25850)) || name.ToLower().EndsWith(StringDecoder.Decode(25955)))
                    result = StringDecoder.Decode(26247);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25871)))
                    result = StringDecoder.Decode(20303);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25888)))
                    result = StringDecoder.Decode(20037);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25916)))
                    result = StringDecoder.Decode(26280);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25944)))
                    result = StringDecoder.Decode(26297);
            }
            else if (layoutIndex == 7)
            {
                // Layout 7's entry for canonical 25888, Decode(20201), is shared with layout 4.
                // The other eight entries here are used only by this layout.
                if (name.EndsWith(StringDecoder.Decode(20398)))
                    name = StringDecoder.Decode(25786);
                else if (name.EndsWith(StringDecoder.Decode(20413)))
                    name = StringDecoder.Decode(25813);
                else if (name.EndsWith(StringDecoder.Decode(20444)))
                    name = StringDecoder.Decode(25824);
                else if (name.EndsWith(StringDecoder.Decode(20475)))
                    name = StringDecoder.Decode(25837);
                else if (name.EndsWith(StringDecoder.Decode(26312)))
                    name = StringDecoder.Decode(25850);
                else if (name.EndsWith(StringDecoder.Decode(20486)))
                    name = StringDecoder.Decode(25871);
                else if (name.EndsWith(StringDecoder.Decode(20201)))
                    name = StringDecoder.Decode(25888);
                else if (name.EndsWith(StringDecoder.Decode(26339)))
                    name = StringDecoder.Decode(25916);
                else if (name.EndsWith(StringDecoder.Decode(26356)))
                    name = StringDecoder.Decode(25944);
                // Mirrors layout 7's first chain. The 25955 alternative again maps to the layout's
                // 25850 entry, Decode(26312), so two different canonical endings give the same
                // result.
                if (name.ToLower().EndsWith(StringDecoder.Decode(25786)))
                    result = StringDecoder.Decode(20398);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25813)))
                    result = StringDecoder.Decode(20413);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25824)))
                    result = StringDecoder.Decode(20444);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25837)))
                    result = StringDecoder.Decode(20475);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25850)) || name.ToLower().EndsWith(StringDecoder.Decode(25955)))
                    result = StringDecoder.Decode(26312);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25871)))
                    result = StringDecoder.Decode(20486);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25888)))
                    result = StringDecoder.Decode(20201);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25916)))
                    result = StringDecoder.Decode(26339);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25944)))
                    result = StringDecoder.Decode(26356);
            }
            else if (layoutIndex == 8)
            {
                // None of layout 8's nine entries is used by any other layout, so changing an ID
                // here affects only layout 8. Any edit still has to be mirrored in the chain that
                // follows.
                if (name.EndsWith(StringDecoder.Decode(20503)))
                    name = StringDecoder.Decode(25786);
                else if (name.EndsWith(StringDecoder.Decode(20522)))
                    name = StringDecoder.Decode(25813);
                else if (name.EndsWith(StringDecoder.Decode(20541)))
                    name = StringDecoder.Decode(25824);
                else if (name.EndsWith(StringDecoder.Decode(20558)))
                    name = StringDecoder.Decode(25837);
                else if (name.EndsWith(StringDecoder.Decode(26365)))
                    name = StringDecoder.Decode(25850);
                else if (name.EndsWith(StringDecoder.Decode(20598)))
                    name = StringDecoder.Decode(25871);
                else if (name.EndsWith(StringDecoder.Decode(20579)))
                    name = StringDecoder.Decode(25888);
                else if (name.EndsWith(StringDecoder.Decode(26384)))
                    name = StringDecoder.Decode(25916);
                else if (name.EndsWith(StringDecoder.Decode(26401)))
                    name = StringDecoder.Decode(25944);
                // The final mirror. Only lines in this chain assign result for layout 8, so an
                // ending that matches no canonical value here leaves the method returning empty.
                if (name.ToLower().EndsWith(StringDecoder.Decode(25786)))
                    result = StringDecoder.Decode(20503);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25813)))
                    result = StringDecoder.Decode(20522);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25824)))
                    result = StringDecoder.Decode(20541);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25837)))
                    result = StringDecoder.Decode(20558);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25850)) || name.ToLower().EndsWith(StringDecoder.Decode(25955)))
                    result = StringDecoder.Decode(26365);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25871)))
                    result = StringDecoder.Decode(20598);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25888)))
                    result = StringDecoder.Decode(20579);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25916)))
                    result = StringDecoder.Decode(26384);
                else if (name.ToLower().EndsWith(StringDecoder.Decode(25944)))
                    result = StringDecoder.Decode(26401);
            }
            // Returns only the layout entry. The canonical form reaches the caller solely through
            // the ref parameter, so a caller that needs both must read name after the call.
            return result;
        }
    }
}
