/*
 * ReturnLanguageText translates a piece of text between one shared set of nine canonical suffixes
 * and the matching suffixes of one of eight languages. Every literal comes from
 * EmbeddedStringReader by numeric key. The caller's selectedLang picks a branch. That branch first
 * may overwrite the by-ref strText with a canonical string when it ends with one of the language's
 * nine suffixes. It then scans the lowercased text for a canonical suffix and returns the paired
 * language text. Each chain is an ordered if/else-if list, so the first hit wins, and the method
 * keeps no state between calls.
 */
using System;
using EmbeddedData;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Returns the language-specific text for the canonical suffix that strText ends with, or
        /// string.Empty when selectedLang matches no branch or no canonical suffix is found.
        /// Because strText is passed by ref, the caller's variable can be replaced by a whole
        /// canonical string, not only its ending. That rewrite is decided by a separate set of
        /// tests run before the lookup that builds the return value. A null strText throws
        /// NullReferenceException once a branch is entered, because EndsWith is called on it
        /// directly. If no branch matches, strText is never read.
        /// </summary>
        public string ReturnLanguageText(ref String strText, String selectedLang)
        {
            // Stays empty unless a test in the lookup chain of the chosen branch matches, so an
            // unknown language or unmatched text yields string.Empty rather than null.
            String TempReturnString = string.Empty;
            // selectedLang is compared with ==, which is ordinal and case-sensitive, so the
            // language value must equal the embedded text exactly. A null selectedLang fails every
            // comparison and falls through to the empty result. Every
            // EmbeddedStringReader.ReadString call in this method is made afresh at each test, and
            // each ToLower below is recomputed per test; nothing is cached between comparisons.
            if (selectedLang == EmbeddedStringReader.ReadString(6853))
            {
                // Normalize step: if strText ends with one of this language's nine suffixes, the
                // whole string is replaced by the canonical text in the same slot. The canonical
                // keys, in order, are 6899, 6947, 6981, 7013, 7057, 7109, 7139, 7167 and 7195, and
                // every branch uses them. Anything before the suffix is discarded. This
                // EndsWith(string) overload is case-sensitive and culture-sensitive, so text whose
                // casing differs from the language suffix is left untouched here. If nothing
                // matches, strText keeps the caller's value.
                if (strText.EndsWith(EmbeddedStringReader.ReadString(6864))) { strText = EmbeddedStringReader.ReadString(6899); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(6926))) { strText = EmbeddedStringReader.ReadString(6947); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(6958))) { strText = EmbeddedStringReader.ReadString(6981); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(6994))) { strText = EmbeddedStringReader.ReadString(7013); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(7026))) { strText = EmbeddedStringReader.ReadString(7057); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(7078))) { strText = EmbeddedStringReader.ReadString(7109); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(7126))) { strText = EmbeddedStringReader.ReadString(7139); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(7156))) { strText = EmbeddedStringReader.ReadString(7167); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(7178))) { strText = EmbeddedStringReader.ReadString(7195); }

                // Lookup step: the current-culture lowercase of strText is tested against the same
                // nine canonical keys, and the first hit returns this branch's language text for
                // that slot. Worked through: text ending with the string under 6864 is rewritten
                // above to the string under 6899. Here its lowercase form is tested against 6899,
                // and on a hit the string under 6864 is returned. Text that already ends with a
                // canonical suffix skips the rewrite but can still be found here.
                if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(6899))) { TempReturnString = EmbeddedStringReader.ReadString(6864); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(6947))) { TempReturnString = EmbeddedStringReader.ReadString(6926); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(6981))) { TempReturnString = EmbeddedStringReader.ReadString(6958); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7013))) { TempReturnString = EmbeddedStringReader.ReadString(6994); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7057)) || strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7206))) { TempReturnString = EmbeddedStringReader.ReadString(7026); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7109))) { TempReturnString = EmbeddedStringReader.ReadString(7078); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7139))) { TempReturnString = EmbeddedStringReader.ReadString(7126); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7167))) { TempReturnString = EmbeddedStringReader.ReadString(7156); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7195))) { TempReturnString = EmbeddedStringReader.ReadString(7178); }
            }
            else if (selectedLang == EmbeddedStringReader.ReadString(7215))
            {
                // Normalize step for the language under key 7215, whose suffix keys run from 7228
                // to 7434 and map by position onto the nine canonical keys. The slot order must be
                // identical here and in the lookup chain below, or the two directions would pair
                // different keys.
                if (strText.EndsWith(EmbeddedStringReader.ReadString(7228))) { strText = EmbeddedStringReader.ReadString(6899); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(7265))) { strText = EmbeddedStringReader.ReadString(6947); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(7302))) { strText = EmbeddedStringReader.ReadString(6981); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(7329))) { strText = EmbeddedStringReader.ReadString(7013); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(7350))) { strText = EmbeddedStringReader.ReadString(7057); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(7383))) { strText = EmbeddedStringReader.ReadString(7109); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(7400))) { strText = EmbeddedStringReader.ReadString(7139); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(7421))) { strText = EmbeddedStringReader.ReadString(7167); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(7434))) { strText = EmbeddedStringReader.ReadString(7195); }

                // Reverse of the chain above: each canonical key returns the same language key
                // that the normalize chain maps onto it. The fifth test also accepts lowercase
                // text ending with the string under 7206 and returns the string under 7350 for it,
                // exactly as for 7057. No normalize chain writes 7206 directly; it applies when
                // the text being tested already ends with that string.
                if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(6899))) { TempReturnString = EmbeddedStringReader.ReadString(7228); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(6947))) { TempReturnString = EmbeddedStringReader.ReadString(7265); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(6981))) { TempReturnString = EmbeddedStringReader.ReadString(7302); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7013))) { TempReturnString = EmbeddedStringReader.ReadString(7329); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7057)) || strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7206))) { TempReturnString = EmbeddedStringReader.ReadString(7350); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7109))) { TempReturnString = EmbeddedStringReader.ReadString(7383); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7139))) { TempReturnString = EmbeddedStringReader.ReadString(7400); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7167))) { TempReturnString = EmbeddedStringReader.ReadString(7421); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7195))) { TempReturnString = EmbeddedStringReader.ReadString(7434); }
            }
            else if (selectedLang == EmbeddedStringReader.ReadString(7445))
            {
                // Normalize step for the language under key 7445. Its seventh suffix key, 7612, is
                // also the seventh key in the branches for 7907 and 8062. The same text is
                // therefore normalized to canonical 7139 whichever of those three languages is
                // selected.
                if (strText.EndsWith(EmbeddedStringReader.ReadString(7458))) { strText = EmbeddedStringReader.ReadString(6899); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(7495))) { strText = EmbeddedStringReader.ReadString(6947); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(7518))) { strText = EmbeddedStringReader.ReadString(6981); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(7541))) { strText = EmbeddedStringReader.ReadString(7013); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(7558))) { strText = EmbeddedStringReader.ReadString(7057); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(7595))) { strText = EmbeddedStringReader.ReadString(7109); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(7612))) { strText = EmbeddedStringReader.ReadString(7139); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(7629))) { strText = EmbeddedStringReader.ReadString(7167); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(7646))) { strText = EmbeddedStringReader.ReadString(7195); }

                // Lookup for the 7445 language. For canonical 7139 it returns the string under
                // 7612, the key it shares with two other languages, so changing that embedded
                // string changes the result for all three.
                if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(6899))) { TempReturnString = EmbeddedStringReader.ReadString(7458); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(6947))) { TempReturnString = EmbeddedStringReader.ReadString(7495); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(6981))) { TempReturnString = EmbeddedStringReader.ReadString(7518); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7013))) { TempReturnString = EmbeddedStringReader.ReadString(7541); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7057)) || strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7206))) { TempReturnString = EmbeddedStringReader.ReadString(7558); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7109))) { TempReturnString = EmbeddedStringReader.ReadString(7595); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7139))) { TempReturnString = EmbeddedStringReader.ReadString(7612); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7167))) { TempReturnString = EmbeddedStringReader.ReadString(7629); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7195))) { TempReturnString = EmbeddedStringReader.ReadString(7646); }
            }
            else if (selectedLang == EmbeddedStringReader.ReadString(7661))
            {
                // Normalize step for the language under key 7661, with suffix keys 7676 to 7896.
                // Order matters within a chain: if one suffix in the list were itself the ending
                // of a later one, only the earlier entry would ever be applied to such text.
                if (strText.EndsWith(EmbeddedStringReader.ReadString(7676))) { strText = EmbeddedStringReader.ReadString(6899); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(7717))) { strText = EmbeddedStringReader.ReadString(6947); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(7754))) { strText = EmbeddedStringReader.ReadString(6981); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(7789))) { strText = EmbeddedStringReader.ReadString(7013); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(7806))) { strText = EmbeddedStringReader.ReadString(7057); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(7843))) { strText = EmbeddedStringReader.ReadString(7109); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(7862))) { strText = EmbeddedStringReader.ReadString(7139); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(7883))) { strText = EmbeddedStringReader.ReadString(7167); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(7896))) { strText = EmbeddedStringReader.ReadString(7195); }

                // Lookup for the 7661 language. Its seventh result, key 7862, is also the seventh
                // suffix in the 8222 branch, so both languages produce the same text for canonical
                // 7139.
                if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(6899))) { TempReturnString = EmbeddedStringReader.ReadString(7676); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(6947))) { TempReturnString = EmbeddedStringReader.ReadString(7717); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(6981))) { TempReturnString = EmbeddedStringReader.ReadString(7754); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7013))) { TempReturnString = EmbeddedStringReader.ReadString(7789); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7057)) || strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7206))) { TempReturnString = EmbeddedStringReader.ReadString(7806); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7109))) { TempReturnString = EmbeddedStringReader.ReadString(7843); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7139))) { TempReturnString = EmbeddedStringReader.ReadString(7862); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7167))) { TempReturnString = EmbeddedStringReader.ReadString(7883); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7195))) { TempReturnString = EmbeddedStringReader.ReadString(7896); }
            }
            else if (selectedLang == EmbeddedStringReader.ReadString(7907))
            {
                // Normalize step for the language under key 7907. Its sixth suffix key, 7999, is
                // also the sixth key in the 8062 branch, so both languages map that text onto
                // canonical 7109. Its seventh, 7612, is shared as noted for the 7445 branch.
                if (strText.EndsWith(EmbeddedStringReader.ReadString(7922))) { strText = EmbeddedStringReader.ReadString(6899); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(7945))) { strText = EmbeddedStringReader.ReadString(6947); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(7958))) { strText = EmbeddedStringReader.ReadString(6981); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(7971))) { strText = EmbeddedStringReader.ReadString(7013); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(7984))) { strText = EmbeddedStringReader.ReadString(7057); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(7999))) { strText = EmbeddedStringReader.ReadString(7109); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(7612))) { strText = EmbeddedStringReader.ReadString(7139); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(8018))) { strText = EmbeddedStringReader.ReadString(7167); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(8037))) { strText = EmbeddedStringReader.ReadString(7195); }

                // Lookup for the 7907 language. It returns 7999 for canonical 7109 and 7612 for
                // canonical 7139, keys that other branches also return. The remaining seven
                // results are keys found only in this branch.
                if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(6899))) { TempReturnString = EmbeddedStringReader.ReadString(7922); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(6947))) { TempReturnString = EmbeddedStringReader.ReadString(7945); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(6981))) { TempReturnString = EmbeddedStringReader.ReadString(7958); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7013))) { TempReturnString = EmbeddedStringReader.ReadString(7971); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7057)) || strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7206))) { TempReturnString = EmbeddedStringReader.ReadString(7984); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7109))) { TempReturnString = EmbeddedStringReader.ReadString(7999); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7139))) { TempReturnString = EmbeddedStringReader.ReadString(7612); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7167))) { TempReturnString = EmbeddedStringReader.ReadString(8018); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7195))) { TempReturnString = EmbeddedStringReader.ReadString(8037); }
            }
            else if (selectedLang == EmbeddedStringReader.ReadString(8062))
            {
                // Normalize step for the language under key 8062. Two of its nine suffix keys,
                // 7999 and 7612, also appear in other branches. The rest, 8081 to 8207, belong
                // only to this branch, and each still maps by slot onto the canonical key in the
                // same position.
                if (strText.EndsWith(EmbeddedStringReader.ReadString(8081))) { strText = EmbeddedStringReader.ReadString(6899); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(8118))) { strText = EmbeddedStringReader.ReadString(6947); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(8133))) { strText = EmbeddedStringReader.ReadString(6981); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(8146))) { strText = EmbeddedStringReader.ReadString(7013); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(8157))) { strText = EmbeddedStringReader.ReadString(7057); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(7999))) { strText = EmbeddedStringReader.ReadString(7109); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(7612))) { strText = EmbeddedStringReader.ReadString(7139); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(8190))) { strText = EmbeddedStringReader.ReadString(7167); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(8207))) { strText = EmbeddedStringReader.ReadString(7195); }

                // Lookup for the 8062 language, mirroring its normalize chain slot by slot. It
                // includes the fifth-slot alternative 7206, which returns the string under 8157
                // just as 7057 does.
                if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(6899))) { TempReturnString = EmbeddedStringReader.ReadString(8081); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(6947))) { TempReturnString = EmbeddedStringReader.ReadString(8118); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(6981))) { TempReturnString = EmbeddedStringReader.ReadString(8133); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7013))) { TempReturnString = EmbeddedStringReader.ReadString(8146); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7057)) || strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7206))) { TempReturnString = EmbeddedStringReader.ReadString(8157); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7109))) { TempReturnString = EmbeddedStringReader.ReadString(7999); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7139))) { TempReturnString = EmbeddedStringReader.ReadString(7612); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7167))) { TempReturnString = EmbeddedStringReader.ReadString(8190); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7195))) { TempReturnString = EmbeddedStringReader.ReadString(8207); }
            }
            else if (selectedLang == EmbeddedStringReader.ReadString(8222))
            {
                // Normalize step for the language under key 8222. Its seventh suffix key, 7862, is
                // shared with the 7661 branch. Its other keys, 8233 to 8382, are used only here.
                if (strText.EndsWith(EmbeddedStringReader.ReadString(8233))) { strText = EmbeddedStringReader.ReadString(6899); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(8248))) { strText = EmbeddedStringReader.ReadString(6947); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(8279))) { strText = EmbeddedStringReader.ReadString(6981); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(8310))) { strText = EmbeddedStringReader.ReadString(7013); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(8321))) { strText = EmbeddedStringReader.ReadString(7057); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(8348))) { strText = EmbeddedStringReader.ReadString(7109); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(7862))) { strText = EmbeddedStringReader.ReadString(7139); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(8365))) { strText = EmbeddedStringReader.ReadString(7167); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(8382))) { strText = EmbeddedStringReader.ReadString(7195); }

                // Lookup for the 8222 language. Canonical 7139 returns 7862, and every other
                // canonical key returns the suffix key normalized in the same slot above.
                if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(6899))) { TempReturnString = EmbeddedStringReader.ReadString(8233); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(6947))) { TempReturnString = EmbeddedStringReader.ReadString(8248); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(6981))) { TempReturnString = EmbeddedStringReader.ReadString(8279); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7013))) { TempReturnString = EmbeddedStringReader.ReadString(8310); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7057)) || strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7206))) { TempReturnString = EmbeddedStringReader.ReadString(8321); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7109))) { TempReturnString = EmbeddedStringReader.ReadString(8348); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7139))) { TempReturnString = EmbeddedStringReader.ReadString(7862); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7167))) { TempReturnString = EmbeddedStringReader.ReadString(8365); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7195))) { TempReturnString = EmbeddedStringReader.ReadString(8382); }
            }
            else if (selectedLang == EmbeddedStringReader.ReadString(8391))
            {
                // Normalize step for the language under key 8391. All nine of its suffix keys,
                // 8406 to 8562, are used by no other branch.
                if (strText.EndsWith(EmbeddedStringReader.ReadString(8406))) { strText = EmbeddedStringReader.ReadString(6899); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(8425))) { strText = EmbeddedStringReader.ReadString(6947); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(8444))) { strText = EmbeddedStringReader.ReadString(6981); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(8461))) { strText = EmbeddedStringReader.ReadString(7013); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(8482))) { strText = EmbeddedStringReader.ReadString(7057); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(8501))) { strText = EmbeddedStringReader.ReadString(7109); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(8526))) { strText = EmbeddedStringReader.ReadString(7139); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(8545))) { strText = EmbeddedStringReader.ReadString(7167); }
                else if (strText.EndsWith(EmbeddedStringReader.ReadString(8562))) { strText = EmbeddedStringReader.ReadString(7195); }

                // Lookup for the 8391 language and the last branch. A selectedLang equal to none
                // of the eight language keys (6853, 7215, 7445, 7661, 7907, 8062, 8222, 8391)
                // skips every chain. strText then stays unchanged and the empty initial value is
                // returned.
                if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(6899))) { TempReturnString = EmbeddedStringReader.ReadString(8406); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(6947))) { TempReturnString = EmbeddedStringReader.ReadString(8425); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(6981))) { TempReturnString = EmbeddedStringReader.ReadString(8444); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7013))) { TempReturnString = EmbeddedStringReader.ReadString(8461); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7057)) || strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7206))) { TempReturnString = EmbeddedStringReader.ReadString(8482); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7109))) { TempReturnString = EmbeddedStringReader.ReadString(8501); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7139))) { TempReturnString = EmbeddedStringReader.ReadString(8526); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7167))) { TempReturnString = EmbeddedStringReader.ReadString(8545); }
                else if (strText.ToLower().EndsWith(EmbeddedStringReader.ReadString(7195))) { TempReturnString = EmbeddedStringReader.ReadString(8562); }
            }
            // The caller receives two results: this return value and the possibly rewritten
            // strText. They come from separate tests, so code depending on one should not assume
            // the other was set.
            return TempReturnString;
        }
    }
}
