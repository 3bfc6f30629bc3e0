/*
 * Builds a fixed in-memory table that pairs short code strings with a fallback model string. Each
 * model string is taken from one of seven properties on Definitions.Instance. DefaultAcModels owns
 * the list and fills it in its constructor, and DefaultModelAssignment is the plain record each
 * row is stored as. Nothing here searches the list, so callers read modelList directly and do
 * their own matching. Definitions.Instance has to be reachable before a DefaultAcModels is
 * created, because every row reads from it during construction.
 */
using System;
using System.Collections.Generic;

namespace BellaRia
{
    /// <summary>
    /// Each instance holds its own list of 271 code-to-model pairs, rebuilt from scratch on every
    /// construction. Two instances never share a list, so edits made through one are invisible to
    /// the other.
    /// </summary>
    public class DefaultAcModels
    {
        /// <summary>
        /// The field initializer creates the list before the constructor body runs, so the Add
        /// calls always have a list to append to. List&lt;T&gt; keeps insertion order and accepts
        /// repeated codes. A search that stops at the first match returns the earliest entry for a
        /// code, while a search that collects all matches can return more than one. The field is
        /// public and writable, so callers can replace it or change its contents after
        /// construction.
        /// </summary>
        public List<DefaultModelAssignment> modelList = new List<DefaultModelAssignment>();

        /// <summary>
        /// Appends rows one at a time in the order written. After it returns, modelList.Count is
        /// 271: index 0 holds A124, index 4 holds A19N and index 270 holds YS11. Each category
        /// value is read from Definitions.Instance at this moment and its string reference is
        /// stored in the row. Reassigning a Definitions property later leaves rows already built
        /// unchanged; only a new DefaultAcModels picks up the new value.
        /// </summary>
        public DefaultAcModels()
        {
            // Each Add creates a new DefaultModelAssignment, so no two rows share an object even
            // when they carry the same category string. The table uses seven category properties:
            // DefaultProp, DefaultAirliner, DefaultGA, DefaultHelo, DefaultRegional, DefaultTwin
            // and DefaultBusiJet.
            modelList.Add(new DefaultModelAssignment("A124", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("A140", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("A148", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("A158", Definitions.Instance.DefaultProp));
            // Codes are stored exactly as written, in upper case letters and digits. Ordinary
            // string equality is ordinal and case sensitive, so a caller's a320 would not match
            // A320. Callers that want looser matching must normalise the input before comparing.
            modelList.Add(new DefaultModelAssignment("A19N", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("A20N", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("A21N", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("A225", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("A306", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("A30B", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("A310", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("A318", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("A319", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("A320", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("A321", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("A332", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("A333", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("A339", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("A342", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("A343", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("A345", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("A346", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("A359", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("A35K", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("A388", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("A3ST", Definitions.Instance.DefaultAirliner));
            // Codes are not fixed length: A5 here, and ATL, C46, MI8 and Y12 further down, are
            // shorter than four characters. Any code that slices, pads or indexes into the ICAO
            // field must not assume four characters.
            modelList.Add(new DefaultModelAssignment("A5", Definitions.Instance.DefaultGA));
            modelList.Add(new DefaultModelAssignment("A748", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("AC68", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("AC90", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("AN12", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("AN24", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("AN26", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("AN28", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("AN30", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("AN32", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("AN72", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("AP22", Definitions.Instance.DefaultProp));
            // A124, A19N and A5 above share a first letter but receive DefaultProp,
            // DefaultAirliner and DefaultGA respectively. A prefix search therefore does not give
            // the same result as an exact one.
            modelList.Add(new DefaultModelAssignment("AS32", Definitions.Instance.DefaultHelo));
            modelList.Add(new DefaultModelAssignment("AS50", Definitions.Instance.DefaultHelo));
            modelList.Add(new DefaultModelAssignment("AT43", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("AT45", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("AT46", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("AT72", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("AT73", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("AT75", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("AT76", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("ATL", Definitions.Instance.DefaultHelo));
            modelList.Add(new DefaultModelAssignment("ATP", Definitions.Instance.DefaultGA));
            modelList.Add(new DefaultModelAssignment("B105", Definitions.Instance.DefaultHelo));
            modelList.Add(new DefaultModelAssignment("B190", Definitions.Instance.DefaultGA));
            modelList.Add(new DefaultModelAssignment("B212", Definitions.Instance.DefaultHelo));
            modelList.Add(new DefaultModelAssignment("B412", Definitions.Instance.DefaultHelo));
            modelList.Add(new DefaultModelAssignment("B429", Definitions.Instance.DefaultHelo));
            // Order is insertion order, not sorted: B37M comes after B429, HERN comes before H25B,
            // and RJ1H comes before R200. A binary search, or any step that assumes sorted codes,
            // would miss entries, so sort a copy first if order matters.
            modelList.Add(new DefaultModelAssignment("B37M", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("B38M", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("B39M", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("B461", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("B462", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("B463", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("B703", Definitions.Instance.DefaultAirliner));
            // B712 through B722 map to DefaultRegional, while B703 just before and B732 just after
            // map to DefaultAirliner. The category follows each exact code, not a numeric range,
            // so a range test around these codes would give a different result from the table.
            modelList.Add(new DefaultModelAssignment("B712", Definitions.Instance.DefaultRegional));
            modelList.Add(new DefaultModelAssignment("B720", Definitions.Instance.DefaultRegional));
            modelList.Add(new DefaultModelAssignment("B721", Definitions.Instance.DefaultRegional));
            modelList.Add(new DefaultModelAssignment("B722", Definitions.Instance.DefaultRegional));
            modelList.Add(new DefaultModelAssignment("B732", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("B733", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("B734", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("B735", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("B736", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("B737", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("B738", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("B739", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("B741", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("B742", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("B743", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("B744", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("B748", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("B74R", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("B74S", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("B752", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("B753", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("B762", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("B763", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("B764", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("B772", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("B77L", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("B773", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("B77W", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("B788", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("B789", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("B78X", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("BA11", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("BCS1", Definitions.Instance.DefaultGA));
            modelList.Add(new DefaultModelAssignment("BCS3", Definitions.Instance.DefaultGA));
            modelList.Add(new DefaultModelAssignment("BE55", Definitions.Instance.DefaultTwin));
            modelList.Add(new DefaultModelAssignment("BE58", Definitions.Instance.DefaultTwin));
            modelList.Add(new DefaultModelAssignment("BELF", Definitions.Instance.DefaultGA));
            modelList.Add(new DefaultModelAssignment("BER2", Definitions.Instance.DefaultGA));
            modelList.Add(new DefaultModelAssignment("BLCF", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("BN2P", Definitions.Instance.DefaultGA));
            // A new code can be added anywhere in this sequence. Its position only changes its
            // index and, if the code is already present, which entry a first-match search finds.
            modelList.Add(new DefaultModelAssignment("C130", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("C152", Definitions.Instance.DefaultGA));
            modelList.Add(new DefaultModelAssignment("C162", Definitions.Instance.DefaultGA));
            modelList.Add(new DefaultModelAssignment("C172", Definitions.Instance.DefaultGA));
            modelList.Add(new DefaultModelAssignment("C72R", Definitions.Instance.DefaultGA));
            modelList.Add(new DefaultModelAssignment("C77R", Definitions.Instance.DefaultGA));
            modelList.Add(new DefaultModelAssignment("C182", Definitions.Instance.DefaultGA));
            modelList.Add(new DefaultModelAssignment("C208", Definitions.Instance.DefaultGA));
            modelList.Add(new DefaultModelAssignment("C210", Definitions.Instance.DefaultTwin));
            modelList.Add(new DefaultModelAssignment("C212", Definitions.Instance.DefaultTwin));
            modelList.Add(new DefaultModelAssignment("C25A", Definitions.Instance.DefaultTwin));
            modelList.Add(new DefaultModelAssignment("C25B", Definitions.Instance.DefaultTwin));
            modelList.Add(new DefaultModelAssignment("C25C", Definitions.Instance.DefaultTwin));
            modelList.Add(new DefaultModelAssignment("C46", Definitions.Instance.DefaultTwin));
            // Nothing checks a code against its category, so whatever pair is written in a call is
            // stored unchanged.
            modelList.Add(new DefaultModelAssignment("C500", Definitions.Instance.DefaultBusiJet));
            modelList.Add(new DefaultModelAssignment("C510", Definitions.Instance.DefaultBusiJet));
            modelList.Add(new DefaultModelAssignment("C525", Definitions.Instance.DefaultBusiJet));
            modelList.Add(new DefaultModelAssignment("C550", Definitions.Instance.DefaultBusiJet));
            modelList.Add(new DefaultModelAssignment("C560", Definitions.Instance.DefaultBusiJet));
            modelList.Add(new DefaultModelAssignment("C56X", Definitions.Instance.DefaultBusiJet));
            modelList.Add(new DefaultModelAssignment("C650", Definitions.Instance.DefaultBusiJet));
            modelList.Add(new DefaultModelAssignment("C680", Definitions.Instance.DefaultBusiJet));
            modelList.Add(new DefaultModelAssignment("C750", Definitions.Instance.DefaultBusiJet));
            modelList.Add(new DefaultModelAssignment("CL2T", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("CL30", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("CL44", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("CL60", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("CN35", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("CONI", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("CRJ1", Definitions.Instance.DefaultRegional));
            modelList.Add(new DefaultModelAssignment("CRJ2", Definitions.Instance.DefaultRegional));
            modelList.Add(new DefaultModelAssignment("CRJ7", Definitions.Instance.DefaultRegional));
            modelList.Add(new DefaultModelAssignment("CRJ9", Definitions.Instance.DefaultRegional));
            modelList.Add(new DefaultModelAssignment("CRJX", Definitions.Instance.DefaultRegional));
            modelList.Add(new DefaultModelAssignment("CVLP", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("CVLT", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("D228", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("D328", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("DC10", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("DC3", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("DC6", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("DC85", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("DC86", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("DC87", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("DC91", Definitions.Instance.DefaultRegional));
            modelList.Add(new DefaultModelAssignment("DC92", Definitions.Instance.DefaultRegional));
            modelList.Add(new DefaultModelAssignment("DC93", Definitions.Instance.DefaultRegional));
            modelList.Add(new DefaultModelAssignment("DC94", Definitions.Instance.DefaultRegional));
            modelList.Add(new DefaultModelAssignment("DC95", Definitions.Instance.DefaultRegional));
            modelList.Add(new DefaultModelAssignment("DH2T", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("DH8A", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("DH8B", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("DH8C", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("DH8D", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("DHC2", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("DHC3", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("DHC4", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("DHC5", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("DHC6", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("DHC7", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("DOVE", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("E110", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("E120", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("E135", Definitions.Instance.DefaultRegional));
            modelList.Add(new DefaultModelAssignment("E135", Definitions.Instance.DefaultRegional));
            modelList.Add(new DefaultModelAssignment("E145", Definitions.Instance.DefaultRegional));
            modelList.Add(new DefaultModelAssignment("E170", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("E190", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("E195", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("E35L", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("E545", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("E190", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("E50P", Definitions.Instance.DefaultBusiJet));
            modelList.Add(new DefaultModelAssignment("E55P", Definitions.Instance.DefaultBusiJet));
            modelList.Add(new DefaultModelAssignment("E75L", Definitions.Instance.DefaultBusiJet));
            modelList.Add(new DefaultModelAssignment("E75S", Definitions.Instance.DefaultBusiJet));
            // Entries using the same category are spread across the table rather than grouped:
            // DefaultHelo rows appear here and also at AS32, B105, MI8 and S61. Collecting every
            // row of one category requires scanning the whole list.
            modelList.Add(new DefaultModelAssignment("EC20", Definitions.Instance.DefaultHelo));
            modelList.Add(new DefaultModelAssignment("EC25", Definitions.Instance.DefaultHelo));
            modelList.Add(new DefaultModelAssignment("EC35", Definitions.Instance.DefaultHelo));
            modelList.Add(new DefaultModelAssignment("EC45", Definitions.Instance.DefaultHelo));
            modelList.Add(new DefaultModelAssignment("ECHO", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("EV97", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("EXPL", Definitions.Instance.DefaultRegional));
            modelList.Add(new DefaultModelAssignment("F100", Definitions.Instance.DefaultRegional));
            modelList.Add(new DefaultModelAssignment("F27", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("F28", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("F2TH", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("F50", Definitions.Instance.DefaultRegional));
            modelList.Add(new DefaultModelAssignment("F70", Definitions.Instance.DefaultRegional));
            modelList.Add(new DefaultModelAssignment("F900", Definitions.Instance.DefaultRegional));
            modelList.Add(new DefaultModelAssignment("FA7X", Definitions.Instance.DefaultBusiJet));
            modelList.Add(new DefaultModelAssignment("G159", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("G21", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("G280", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("G73T", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("GL5T", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("GLEX", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("GLF4", Definitions.Instance.DefaultBusiJet));
            modelList.Add(new DefaultModelAssignment("GLF5", Definitions.Instance.DefaultBusiJet));
            modelList.Add(new DefaultModelAssignment("GLF6", Definitions.Instance.DefaultBusiJet));
            modelList.Add(new DefaultModelAssignment("HERN", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("H25B", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("H25C", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("HDJT", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("I114", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("IL18", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("IL62", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("IL76", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("IL86", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("IL96", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("J328", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("JS31", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("JS32", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("JS41", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("JU52", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("L101", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("L188", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("L410", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("LJ35", Definitions.Instance.DefaultBusiJet));
            modelList.Add(new DefaultModelAssignment("LJ60", Definitions.Instance.DefaultBusiJet));
            modelList.Add(new DefaultModelAssignment("MD11", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("MD81", Definitions.Instance.DefaultRegional));
            modelList.Add(new DefaultModelAssignment("MD82", Definitions.Instance.DefaultRegional));
            modelList.Add(new DefaultModelAssignment("MD83", Definitions.Instance.DefaultRegional));
            modelList.Add(new DefaultModelAssignment("MD87", Definitions.Instance.DefaultRegional));
            modelList.Add(new DefaultModelAssignment("MD88", Definitions.Instance.DefaultRegional));
            modelList.Add(new DefaultModelAssignment("MD90", Definitions.Instance.DefaultRegional));
            modelList.Add(new DefaultModelAssignment("MI8", Definitions.Instance.DefaultHelo));
            modelList.Add(new DefaultModelAssignment("MI24", Definitions.Instance.DefaultHelo));
            modelList.Add(new DefaultModelAssignment("MU2", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("N262", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("NOMA", Definitions.Instance.DefaultProp));
            // P28A and P28B differ only in their last character, so an exact comparison is needed
            // to tell them apart. A truncated key would merge the two rows.
            modelList.Add(new DefaultModelAssignment("P06T", Definitions.Instance.DefaultGA));
            modelList.Add(new DefaultModelAssignment("P28A", Definitions.Instance.DefaultGA));
            modelList.Add(new DefaultModelAssignment("P28B", Definitions.Instance.DefaultGA));
            modelList.Add(new DefaultModelAssignment("P68", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("PA31", Definitions.Instance.DefaultTwin));
            modelList.Add(new DefaultModelAssignment("PA44", Definitions.Instance.DefaultTwin));
            modelList.Add(new DefaultModelAssignment("PA46", Definitions.Instance.DefaultTwin));
            modelList.Add(new DefaultModelAssignment("PC12", Definitions.Instance.DefaultGA));
            modelList.Add(new DefaultModelAssignment("PC6T", Definitions.Instance.DefaultGA));
            modelList.Add(new DefaultModelAssignment("RJ1H", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("R200", Definitions.Instance.DefaultHelo));
            modelList.Add(new DefaultModelAssignment("RJ70", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("RJ85", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("S210", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("S58T", Definitions.Instance.DefaultHelo));
            modelList.Add(new DefaultModelAssignment("S601", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("S61", Definitions.Instance.DefaultHelo));
            modelList.Add(new DefaultModelAssignment("S65C", Definitions.Instance.DefaultHelo));
            modelList.Add(new DefaultModelAssignment("S76", Definitions.Instance.DefaultHelo));
            modelList.Add(new DefaultModelAssignment("S92", Definitions.Instance.DefaultHelo));
            modelList.Add(new DefaultModelAssignment("SB20", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("SC7", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("SF34", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("SH33", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("SH36", Definitions.Instance.DefaultProp));
            modelList.Add(new DefaultModelAssignment("SU95", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("T134", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("T144", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("T154", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("T204", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("TB20", Definitions.Instance.DefaultGA));
            modelList.Add(new DefaultModelAssignment("TL20", Definitions.Instance.DefaultGA));
            modelList.Add(new DefaultModelAssignment("TRIS", Definitions.Instance.DefaultGA));
            modelList.Add(new DefaultModelAssignment("WW24", Definitions.Instance.DefaultGA));
            modelList.Add(new DefaultModelAssignment("Y12", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("YK40", Definitions.Instance.DefaultAirliner));
            modelList.Add(new DefaultModelAssignment("YK42", Definitions.Instance.DefaultAirliner));
            // The list is complete after this last Add. The constructor does no sorting,
            // de-duplication or indexing, so any faster lookup, such as a dictionary keyed by
            // code, has to be built by the caller. Building one with Dictionary.Add throws
            // ArgumentException for any code that appears more than once, whereas assigning
            // through the indexer keeps the last such row.
            modelList.Add(new DefaultModelAssignment("YS11", Definitions.Instance.DefaultAirliner));
        }

    }

    /// <summary>
    /// A mutable record for one table row: two public string fields that the constructor sets and
    /// anyone holding the object can later overwrite. It performs no validation, so null or empty
    /// strings are stored as given.
    /// </summary>
    public class DefaultModelAssignment
    {
        /// <summary>
        /// The code a row is matched on, stored exactly as passed with no trimming or case change.
        /// The table's upper case spelling is what callers compare against.
        /// </summary>
        public String ICAO;
        /// <summary>
        /// The fallback model string for the code, assigned by reference from the argument. It
        /// holds whichever Definitions.Instance property value was current when the row was built.
        /// </summary>
        public String defaultModel;

        /// <summary>
        /// Takes the code first and the model string second. Both parameters are String, so swapped
        /// arguments still compile, and argument order at each call site decides which field gets
        /// which value.
        /// </summary>
        public DefaultModelAssignment(String icao, String defaultModel)
        {
            // The parameter icao differs in case from the field ICAO, and C# names are case
            // sensitive, so these two names refer to different variables.
            this.ICAO = icao;
            // The this qualifier is required here because the parameter has the same name as the
            // field. Without it the parameter would be assigned to itself and the field would stay
            // null.
            this.defaultModel = defaultModel;
        }
    }
}
