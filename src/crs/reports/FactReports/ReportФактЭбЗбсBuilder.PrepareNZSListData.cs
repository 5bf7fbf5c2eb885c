/*
 * Builds the formula text for one row of a wide sheet by writing strings into row iterator of the
 * shared two-dimensional array PageFullNzs, one per column index. Most cells come from the
 * class-level format strings LinkFormulaForCurYClmn (one column letter) and
 * LinkFormulaSumCurYandNzsClmn (two letters), fed by Help.GetColumnByNumber. The remaining cells
 * are literal SUM, INDIRECT and IF formulas. SUM cells embed the sheet row iterator + 11, while
 * INDIRECT(...&ROW()) cells resolve against whatever row they end up in. PageFullNzs must already
 * hold the row and at least 666 columns, since index 665 is written.
 */
using System;
using crs.model;
using crs.reports;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Color = System.Drawing.Color;

namespace crs.reports.FactReports
{
    internal partial class ReportФактЭбЗбсBuilder
    {
        internal partial class BenchData
        {
            /// <summary>
            /// The hard-coded letters agree with array index k landing in sheet column k+1 (16 is
            /// Q, 110 is DG, 143 is EN). Read that way, each SUM cell totals the block written by
            /// the loop just before it, and indices 106, 117 and 464 add those subtotal cells
            /// together. startDateInclusive only supplies the year compared at indices 664 and 665.
            /// </summary>
            private void PrepareNZSListData(DateTime startDateInclusive, int
                iterator)
            {
                // Added to the index to get the first letter from index 52 on: index 52 gives
                // column 101 and index 111 gives 160. The hard-coded first letters at 107 (EZ),
                // 108 (FA), 144 (GK), 463 (SR) and 633 (ZF) follow the same +49 step.
                int colShift = 49;
                // Subtracted to get the second letter of each pair: index 111 gives column 20 and
                // index 144 gives 53, matching the hard-coded BA; Q at 108 and NH at 463 follow
                // the same step.
                int colShiftForRightIndirects = 91; //=91. Не менять, иначе правки вылезут к др. ссылкам на текущий год и выше.

                // Index 0 links column 1 and index 15 links column 16.
                for (int i = 0; i <= 15; i++)
                {
                    PageFullNzs[iterator, i] =
                        string.Format(LinkFormulaForCurYClmn,
                            Help.GetColumnByNumber(i + 1));
                }

                // Breaks the i+1 run by pairing Q (column 17, which is i+1) with K (column 11).
                PageFullNzs[iterator, 16] =
                    string.Format(LinkFormulaSumCurYandNzsClmn, "Q", "K");

                // Skips ahead 13 columns: index 17 links column 30 and index 48 links column 61.
                for (int i = 17; i <= 48; i++)
                {
                    PageFullNzs[iterator, i] =
                        string.Format(LinkFormulaForCurYClmn,
                            Help.GetColumnByNumber(i + 13));
                }

                // Pairs columns 62 to 64 with columns 12 to 14 (i+13 with i-37).
                for (int i = 49; i <= 51; i++)
                {
                    PageFullNzs[iterator, i] =
                        string.Format(LinkFormulaSumCurYandNzsClmn, Help.GetColumnByNumber(i + 13),
                            Help.GetColumnByNumber(i - 37));
                }


                // Single links for the middle block, from index 52 at column 101 to index 105 at
                // column 154.
                for (int i = 52; i <= 105; i++)
                {
                    PageFullNzs[iterator, i] =
                        string.Format(LinkFormulaForCurYClmn, Help.GetColumnByNumber(i + colShift));
                }

                // Grand total of six cells in the same row: DG (index 110), DN (117), QW (464), DE
                // (108), XP (639) and YE (654). It therefore depends on subtotal cells that are
                // written further down.
                PageFullNzs[iterator, 106] =
                    "=INDIRECT(\"DG\"&ROW())+INDIRECT(\"DN\"&ROW())+INDIRECT(\"QW\"&ROW())+INDIRECT(\"DE\"&ROW())+INDIRECT(\"XP\"&ROW())+INDIRECT(\"YE\"&ROW())";
                PageFullNzs[iterator, 107] =
                    string.Format(LinkFormulaForCurYClmn, "EZ");
                PageFullNzs[iterator, 108] =
                    string.Format(LinkFormulaSumCurYandNzsClmn, "FA", "Q");
                PageFullNzs[iterator, 109] =
                    string.Format(LinkFormulaForCurYClmn, "FB");
                // Totals DH:DM, which are the six cells filled by the next loop (indices 111 to
                // 116). The row number is iterator + 11, so iterator 0 targets sheet row 11; this
                // offset must match the row the data is actually written to.
                PageFullNzs[iterator, 110] =
                    string.Format("=SUM(DH{0}:DM{0})", (iterator + 11));

                // Pairs columns 160 to 165 with columns 20 to 25.
                for (int i = 111; i <= 116; i++)
                {
                    PageFullNzs[iterator, i] =
                        string.Format(LinkFormulaSumCurYandNzsClmn, Help.GetColumnByNumber(i + colShift),
                            Help.GetColumnByNumber(i - colShiftForRightIndirects));
                }
                // Adds the subtotal cells of the blocks that follow (EN at 143, FJ at 165, GE at
                // 186, GZ at 207, through PB, PY and QU). It also adds PC, PD, PZ and QV, which
                // are paired cells lying outside their neighbouring SUM ranges. A new block needs
                // its subtotal letter added here.
                PageFullNzs[iterator, 117] =
                    "=INDIRECT(\"EN\"&ROW())+INDIRECT(\"FJ\"&ROW())+INDIRECT(\"GZ\"&ROW())+INDIRECT(\"HU\"&ROW())+INDIRECT(\"IP\"&ROW())+INDIRECT(\"JK\"&ROW())+INDIRECT(\"KF\"&ROW())+INDIRECT(\"LA\"&ROW())+INDIRECT(\"LV\"&ROW())+INDIRECT(\"MQ\"&ROW())+INDIRECT(\"NL\"&ROW())+INDIRECT(\"OG\"&ROW())+INDIRECT(\"PB\"&ROW())+INDIRECT(\"PC\"&ROW())+INDIRECT(\"PD\"&ROW())+INDIRECT(\"PY\"&ROW())+INDIRECT(\"PZ\"&ROW())+INDIRECT(\"QU\"&ROW())+INDIRECT(\"QV\"&ROW())+INDIRECT(\"GE\"&ROW())";
                // Pairs columns 167 to 191 with columns 27 to 51. The literal 91 here and in the
                // next two loops equals colShiftForRightIndirects.
                for (int i = 118; i <= 142; i++)
                {
                    PageFullNzs[iterator, i] =
                        string.Format(LinkFormulaSumCurYandNzsClmn, Help.GetColumnByNumber(i + colShift),
                            Help.GetColumnByNumber(i - 91));
                }
                // Subtotal of the 25 cells just written (DO:EM, indices 118 to 142), using the
                // same iterator + 11 row.
                PageFullNzs[iterator, 143] =
                    string.Format("=SUM(DO{0}:EM{0})", (iterator + 11));
                // Stands alone between blocks, outside the EP:FI subtotal. GK and BA are the
                // letters the +49/-91 rule gives for index 144.
                PageFullNzs[iterator, 144] =
                    string.Format(LinkFormulaSumCurYandNzsClmn, "GK", "BA");
                // From here the pattern repeats: a run of paired cells, then at the next index a
                // SUM over those columns. For example, indices 145 to 164 are summed at 165 as
                // EP:FI.
                for (int i = 145; i <= 164; i++)
                {
                    PageFullNzs[iterator, i] =
                        string.Format(LinkFormulaSumCurYandNzsClmn, Help.GetColumnByNumber(i + colShift),
                            Help.GetColumnByNumber(i - 91));
                }
                PageFullNzs[iterator, 165] =
                    string.Format("=SUM(EP{0}:FI{0})", (iterator + 11));

                for (int i = 166; i <= 185; i++)
                {
                    PageFullNzs[iterator, i] =
                        string.Format(LinkFormulaSumCurYandNzsClmn, Help.GetColumnByNumber(i + colShift),
                            Help.GetColumnByNumber(i - 91));
                }
                PageFullNzs[iterator, 186] =
                    string.Format("=SUM(FK{0}:GD{0})", (iterator + 11));
                // Pairs columns 236 to 255 with columns 96 to 115; they are summed at 207 as
                // GF:GY.
                for (int i = 187; i <= 206; i++)
                {
                    PageFullNzs[iterator, i] =
                        string.Format(LinkFormulaSumCurYandNzsClmn, Help.GetColumnByNumber(i + colShift),
                            Help.GetColumnByNumber(i - colShiftForRightIndirects));
                }
                PageFullNzs[iterator, 207] =
                    string.Format("=SUM(GF{0}:GY{0})", (iterator + 11));
                for (int i = 208; i <= 227; i++)
                {
                    PageFullNzs[iterator, i] =
                        string.Format(LinkFormulaSumCurYandNzsClmn, Help.GetColumnByNumber(i + colShift),
                            Help.GetColumnByNumber(i - colShiftForRightIndirects));
                }
                PageFullNzs[iterator, 228] =
                    string.Format("=SUM(HA{0}:HT{0})", (iterator + 11));


                // Twenty cells summed at 249 as HV:IO, whose subtotal HU at 228 belongs to the
                // previous block.
                for (int i = 229; i <= 248; i++)
                {
                    PageFullNzs[iterator, i] =
                        string.Format(LinkFormulaSumCurYandNzsClmn, Help.GetColumnByNumber(i + colShift),
                            Help.GetColumnByNumber(i - colShiftForRightIndirects));
                }
                PageFullNzs[iterator, 249] =
                    string.Format("=SUM(HV{0}:IO{0})", (iterator + 11));
                for (int i = 250; i <= 269; i++)
                {
                    PageFullNzs[iterator, i] =
                        string.Format(LinkFormulaSumCurYandNzsClmn, Help.GetColumnByNumber(i + colShift),
                            Help.GetColumnByNumber(i - colShiftForRightIndirects));
                }
                PageFullNzs[iterator, 270] =
                    string.Format("=SUM(IQ{0}:JJ{0})", (iterator + 11));
                for (int i = 271; i <= 290; i++)
                {
                    PageFullNzs[iterator, i] =
                        string.Format(LinkFormulaSumCurYandNzsClmn, Help.GetColumnByNumber(i + colShift),
                            Help.GetColumnByNumber(i - colShiftForRightIndirects));
                }
                PageFullNzs[iterator, 291] =
                    string.Format("=SUM(JL{0}:KE{0})", (iterator + 11));
                for (int i = 292; i <= 311; i++)
                {
                    PageFullNzs[iterator, i] =
                        string.Format(LinkFormulaSumCurYandNzsClmn, Help.GetColumnByNumber(i + colShift),
                            Help.GetColumnByNumber(i - colShiftForRightIndirects));
                }
                PageFullNzs[iterator, 312] =
                    string.Format("=SUM(KG{0}:KZ{0})", (iterator + 11));
                for (int i = 313; i <= 332; i++)
                {
                    PageFullNzs[iterator, i] =
                        string.Format(LinkFormulaSumCurYandNzsClmn, Help.GetColumnByNumber(i + colShift),
                            Help.GetColumnByNumber(i - colShiftForRightIndirects));
                }
                PageFullNzs[iterator, 333] =
                    string.Format("=SUM(LB{0}:LU{0})", (iterator + 11));

                // Pairs columns 383 to 402 with columns 243 to 262; they are summed at 354 as
                // LW:MP.
                for (int i = 334; i <= 353; i++)
                {
                    PageFullNzs[iterator, i] =
                        string.Format(LinkFormulaSumCurYandNzsClmn, Help.GetColumnByNumber(i + colShift),
                            Help.GetColumnByNumber(i - colShiftForRightIndirects));
                }
                PageFullNzs[iterator, 354] =
                    string.Format("=SUM(LW{0}:MP{0})", (iterator + 11));
                for (int i = 355; i <= 374; i++)
                {
                    PageFullNzs[iterator, i] =
                        string.Format(LinkFormulaSumCurYandNzsClmn, Help.GetColumnByNumber(i + colShift),
                            Help.GetColumnByNumber(i - colShiftForRightIndirects));
                }
                PageFullNzs[iterator, 375] =
                    string.Format("=SUM(MR{0}:NK{0})", (iterator + 11));
                for (int i = 376; i <= 395; i++)
                {
                    PageFullNzs[iterator, i] =
                        string.Format(LinkFormulaSumCurYandNzsClmn, Help.GetColumnByNumber(i + colShift),
                            Help.GetColumnByNumber(i - colShiftForRightIndirects));
                }
                PageFullNzs[iterator, 396] =
                    string.Format("=SUM(NM{0}:OF{0})", (iterator + 11));
                for (int i = 397; i <= 416; i++)
                {
                    PageFullNzs[iterator, i] =
                        string.Format(LinkFormulaSumCurYandNzsClmn, Help.GetColumnByNumber(i + colShift),
                            Help.GetColumnByNumber(i - colShiftForRightIndirects));
                }
                PageFullNzs[iterator, 417] =
                    string.Format("=SUM(OH{0}:PA{0})", (iterator + 11));
                // This block holds 22 cells (418 to 439), but the SUM at 440 covers only the last
                // 20 (PE:PX). PC and PD at 418 and 419 are added to the index 117 total instead.
                for (int i = 418; i <= 439; i++)
                {
                    PageFullNzs[iterator, i] =
                        string.Format(LinkFormulaSumCurYandNzsClmn, Help.GetColumnByNumber(i + colShift),
                            Help.GetColumnByNumber(i - colShiftForRightIndirects));
                }
                PageFullNzs[iterator, 440] =
                    string.Format("=SUM(PE{0}:PX{0})", (iterator + 11));
                // Holds 21 cells. The first, PZ at 441, lies outside the QA:QT sum at 462 and is
                // added separately at index 117.
                for (int i = 441; i <= 461; i++)
                {
                    PageFullNzs[iterator, i] =
                        string.Format(LinkFormulaSumCurYandNzsClmn, Help.GetColumnByNumber(i + colShift),
                            Help.GetColumnByNumber(i - colShiftForRightIndirects));
                }
                PageFullNzs[iterator, 462] =
                    string.Format("=SUM(QA{0}:QT{0})", (iterator + 11));
                // Standalone pair like index 144. Its column QV is picked up directly by the index
                // 117 total.
                PageFullNzs[iterator, 463] =
                    string.Format(LinkFormulaSumCurYandNzsClmn, "SR", "NH");
                // Second grand total for the blocks from 465 on. RR, SM, TH, UC, UX, VS, WN and XI
                // are the subtotal cells at 485 through 632, and XJ is the standalone cell at 633.
                PageFullNzs[iterator, 464] =
                    "=INDIRECT(\"RR\"&ROW())+INDIRECT(\"SM\"&ROW())+INDIRECT(\"TH\"&ROW())+INDIRECT(\"UC\"&ROW())+INDIRECT(\"UX\"&ROW())+INDIRECT(\"VS\"&ROW())+INDIRECT(\"WN\"&ROW())+INDIRECT(\"XI\"&ROW())+INDIRECT(\"XJ\"&ROW())";

                // Pairs columns 514 to 533 with columns 374 to 393.
                for (int i = 465; i <= 484; i++)
                {
                    PageFullNzs[iterator, i] =
                        string.Format(LinkFormulaSumCurYandNzsClmn, Help.GetColumnByNumber(i + colShift),
                            Help.GetColumnByNumber(i - colShiftForRightIndirects));
                }
                PageFullNzs[iterator, 485] =
                    string.Format("=SUM(QX{0}:RQ{0})", (iterator + 11));

                // Twenty cells summed at 506 as RS:SL.
                for (int i = 486; i <= 505; i++)
                {
                    PageFullNzs[iterator, i] =
                        string.Format(LinkFormulaSumCurYandNzsClmn, Help.GetColumnByNumber(i + colShift),
                            Help.GetColumnByNumber(i - colShiftForRightIndirects));
                }
                PageFullNzs[iterator, 506] =
                    string.Format("=SUM(RS{0}:SL{0})", (iterator + 11));
                for (int i = 507; i <= 526; i++)
                {
                    PageFullNzs[iterator, i] =
                        string.Format(LinkFormulaSumCurYandNzsClmn, Help.GetColumnByNumber(i + colShift),
                            Help.GetColumnByNumber(i - colShiftForRightIndirects));
                }
                PageFullNzs[iterator, 527] =
                    string.Format("=SUM(SN{0}:TG{0})", (iterator + 11));
                for (int i = 528; i <= 547; i++)
                {
                    PageFullNzs[iterator, i] =
                        string.Format(LinkFormulaSumCurYandNzsClmn, Help.GetColumnByNumber(i + colShift),
                            Help.GetColumnByNumber(i - colShiftForRightIndirects));
                }
                PageFullNzs[iterator, 548] =
                    string.Format("=SUM(TI{0}:UB{0})", (iterator + 11));
                for (int i = 549; i <= 568; i++)
                {
                    PageFullNzs[iterator, i] =
                        string.Format(LinkFormulaSumCurYandNzsClmn, Help.GetColumnByNumber(i + colShift),
                            Help.GetColumnByNumber(i - colShiftForRightIndirects));
                }
                PageFullNzs[iterator, 569] =
                    string.Format("=SUM(UD{0}:UW{0})", (iterator + 11));
                for (int i = 570; i <= 589; i++)
                {
                    PageFullNzs[iterator, i] =
                        string.Format(LinkFormulaSumCurYandNzsClmn, Help.GetColumnByNumber(i + colShift),
                            Help.GetColumnByNumber(i - colShiftForRightIndirects));
                }
                PageFullNzs[iterator, 590] =
                    string.Format("=SUM(UY{0}:VR{0})", (iterator + 11));
                // Pairs columns 640 to 659 with columns 500 to 519; they are summed at 611 as
                // VT:WM.
                for (int i = 591; i <= 610; i++)
                {
                    PageFullNzs[iterator, i] =
                        string.Format(LinkFormulaSumCurYandNzsClmn, Help.GetColumnByNumber(i + colShift),
                            Help.GetColumnByNumber(i - colShiftForRightIndirects));
                }
                PageFullNzs[iterator, 611] =
                    string.Format("=SUM(VT{0}:WM{0})", (iterator + 11));
                for (int i = 612; i <= 631; i++)
                {
                    PageFullNzs[iterator, i] =
                        string.Format(LinkFormulaSumCurYandNzsClmn, Help.GetColumnByNumber(i + colShift),
                            Help.GetColumnByNumber(i - colShiftForRightIndirects));
                }
                PageFullNzs[iterator, 632] =
                    string.Format("=SUM(WO{0}:XH{0})", (iterator + 11));
                // Follows the same +49/-91 step as the loops, giving columns 682 and 542.
                PageFullNzs[iterator, 633] =
                    string.Format(LinkFormulaSumCurYandNzsClmn, "ZF", "TV"); //=ZF+TV
                // Five cells (indices 634 to 638), summed at 639 as XK:XO.
                for (int i = 634; i <= 638; i++)
                {
                    PageFullNzs[iterator, i] =
                        string.Format(LinkFormulaSumCurYandNzsClmn, Help.GetColumnByNumber(i + colShift),
                            Help.GetColumnByNumber(i - colShiftForRightIndirects));
                }
                PageFullNzs[iterator, 639] =
                    string.Format("=SUM(XK{0}:XO{0})", (iterator + 11));
                // Fourteen cells, summed at 654 as XQ:YD. That subtotal, YE, is one of the six
                // terms at index 106.
                for (int i = 640; i <= 653; i++)
                {
                    PageFullNzs[iterator, i] =
                        string.Format(LinkFormulaSumCurYandNzsClmn, Help.GetColumnByNumber(i + colShift),
                            Help.GetColumnByNumber(i - colShiftForRightIndirects));
                }
                PageFullNzs[iterator, 654] =
                    string.Format("=SUM(XQ{0}:YD{0})", (iterator + 11));

                // Reads the date in AS. An empty cell has serial 0, whose YEAR is 1900, so the
                // result is blank. A date in the year held in 'Текущий год'!P2 yields its month (a
                // March date gives 3), and any other date yields its year.
                PageFullNzs[iterator, 656] =
                    "=IF(YEAR(INDIRECT(\"AS\"&ROW()))=1900=TRUE,\"\",IF(YEAR(INDIRECT(\"AS\"&ROW()))=YEAR(INDIRECT(\"'Текущий год'!$P$2\"))=TRUE,MONTH(INDIRECT(\"AS\"&ROW())),YEAR(INDIRECT(\"AS\"&ROW()))))";
                // Returns blank when YK holds ННС or БННС. Otherwise it returns пилот if J is
                // пилот, перебур or пилот+перебур, and blank if not. The inner IF(...,"пилот",0)=0
                // test and the outer OR repeat the same check.
                PageFullNzs[iterator, 657] =
                    "=IF(OR(INDIRECT(\"YK\"&ROW())=\"ННС\",INDIRECT(\"YK\"&ROW())=\"БННС\"),\"\",IF(IF(OR(INDIRECT(\"J\"&ROW())=\"пилот\"=TRUE,INDIRECT(\"J\"&ROW())=\"перебур\"=TRUE,INDIRECT(\"J\"&ROW())=\"пилот+перебур\"=TRUE)=TRUE,\"пилот\",0)=0=TRUE,\"\",IF(OR(INDIRECT(\"J\"&ROW())=\"пилот\"=TRUE,INDIRECT(\"J\"&ROW())=\"перебур\"=TRUE,INDIRECT(\"J\"&ROW())=\"пилот+перебур\"=TRUE)=TRUE,\"пилот\")))";
                // An empty N compares equal to 0 and gives blank. МГРП becomes ГРП only when YK is
                // ННС or БННС; any other N value is copied unchanged.
                PageFullNzs[iterator, 658] =
                    "=IF(INDIRECT(\"N\"&ROW())=0=TRUE,\"\",IF(AND(INDIRECT(\"N\"&ROW())=\"МГРП\",OR(INDIRECT(\"YK\"&ROW())=\"ННС\",INDIRECT(\"YK\"&ROW())=\"БННС\"))=TRUE,\"ГРП\",INDIRECT(\"N\"&ROW())))";
                // Copies L, turning an empty cell, which equals 0, into blank instead of 0.
                PageFullNzs[iterator, 659] =
                    "=IF(INDIRECT(\"L\"&ROW())=0=TRUE,\"\",INDIRECT(\"L\"&ROW()))";
                // Order matters: МСС in YG wins first, and водозаборная in H blanks the cell
                // before G is checked. The four ННС variants collapse to ННС and the four ГС
                // variants to ГС. БГС and БННС pass through, and any other G gives blank.
                PageFullNzs[iterator, 660] =
                    "=IF(INDIRECT(\"YG\"&ROW())=\"МСС\"=TRUE,\"МСС\",IF(INDIRECT(\"H\"&ROW())=\"водозаборная\"=TRUE,\"\",IF(OR(INDIRECT(\"G\"&ROW())=\"ННС\"=TRUE,INDIRECT(\"G\"&ROW())=\"ННС Юра\"=TRUE,INDIRECT(\"G\"&ROW())=\"ННС Палеозой\"=TRUE,INDIRECT(\"G\"&ROW())=\"ННС Бажен\"=TRUE)=TRUE,\"ННС\",IF(OR(INDIRECT(\"G\"&ROW())=\"ГС\"=TRUE,INDIRECT(\"G\"&ROW())=\"ГС Юра\"=TRUE,INDIRECT(\"G\"&ROW())=\"ГС Палеозой\"=TRUE,INDIRECT(\"G\"&ROW())=\"ГС Бажен\"=TRUE)=TRUE,\"ГС\",IF(INDIRECT(\"G\"&ROW())=\"БГС\"=TRUE,\"БГС\",IF(INDIRECT(\"G\"&ROW())=\"БННС\"=TRUE,\"БННС\",\"\"))))))";
                // Same precedence as the previous cell, but keeps more detail. Бажен and Палеозой
                // variants become ННС ТРИЗ or ГС ТРИЗ, and an empty G gives blank. Every other G
                // value is copied as is, so ГС Юра stays ГС Юра.
                PageFullNzs[iterator, 661] =
                    "=IF(INDIRECT(\"YJ\"&ROW())=\"МСС\"=TRUE,\"МСС\",IF(INDIRECT(\"G\"&ROW())=0,\"\",IF(INDIRECT(\"H\"&ROW())=\"водозаборная\"=TRUE,\"\",(IF(OR(INDIRECT(\"G\"&ROW())=\"ННС Бажен\"=TRUE,INDIRECT(\"G\"&ROW())=\"ННС Палеозой\"=TRUE)=TRUE,\"ННС ТРИЗ\",(IF(OR(INDIRECT(\"G\"&ROW())=\"ГС Бажен\"=TRUE,INDIRECT(\"G\"&ROW())=\"ГС Палеозой\"=TRUE)=TRUE,\"ГС ТРИЗ\",INDIRECT(\"G\"&ROW()))))))))";
                // Returns ЗБС МСС when YK is МСС and G is БННС or БГС. Otherwise it returns МСС if
                // YJ is МСС, else YK, YI and YH joined in that order, with empty cells adding
                // nothing.
                PageFullNzs[iterator, 662] =
                    "=IF(AND(INDIRECT(\"YK\"&ROW())=\"МСС\"=TRUE,OR(INDIRECT(\"G\"&ROW())=\"БННС\"=TRUE,INDIRECT(\"G\"&ROW())=\"БГС\"=TRUE))=TRUE,\"ЗБС МСС\",IF(INDIRECT(\"YJ\"&ROW())=\"МСС\"=TRUE, \"МСС\",CONCATENATE(INDIRECT(\"YK\"&ROW()),INDIRECT(\"YI\"&ROW()),INDIRECT(\"YH\"&ROW()),)))";
                PageFullNzs[iterator, 663] =
                    "=IF(AND(INDIRECT(\"YK\"&ROW())=\"МСС\"=TRUE,OR(INDIRECT(\"G\"&ROW())=\"БННС\"=TRUE,INDIRECT(\"G\"&ROW())=\"БГС\"=TRUE))=TRUE,\"ЗБС МСС\",IF(INDIRECT(\"YJ\"&ROW())=\"МСС\"=TRUE,\"МСС\",CONCATENATE(INDIRECT(\"YL\"&ROW()),INDIRECT(\"YI\"&ROW()),INDIRECT(\"YH\"&ROW()),)))";

                // Same as index 662, but only for rows whose AS date falls in the year of
                // startDateInclusive; other rows are blank. The ЗБС МСС branch is checked before
                // the year test, so it applies in any year. The year is written in as a literal,
                // so a start date in year N produces =N.
                PageFullNzs[iterator, 664] =
                    "=IF(AND(INDIRECT(\"YK\"&ROW())=\"МСС\"=TRUE,OR(INDIRECT(\"G\"&ROW())=\"БННС\"=TRUE,INDIRECT(\"G\"&ROW())=\"БГС\"=TRUE))=TRUE,\"ЗБС МСС\",IF(YEAR(INDIRECT(\"AS\"&ROW()))=" +
                    startDateInclusive.Year.ToString() +
                    ",IF(INDIRECT(\"YJ\"&ROW())=\"МСС\"=TRUE,\"МСС\",CONCATENATE(INDIRECT(\"YK\"&ROW()),INDIRECT(\"YI\"&ROW()),INDIRECT(\"YH\"&ROW()),)),\"\"))";
                // Mirrors index 663 (YL instead of YK), with the same year literal and the same
                // ЗБС МСС branch ahead of it.
                PageFullNzs[iterator, 665] =
                    "=IF(AND(INDIRECT(\"YK\"&ROW())=\"МСС\"=TRUE,OR(INDIRECT(\"G\"&ROW())=\"БННС\"=TRUE,INDIRECT(\"G\"&ROW())=\"БГС\"=TRUE))=TRUE,\"ЗБС МСС\",IF(YEAR(INDIRECT(\"AS\"&ROW()))=" +
                    startDateInclusive.Year.ToString() +
                    ",IF(INDIRECT(\"YJ\"&ROW())=\"МСС\"=TRUE,\"МСС\",CONCATENATE(INDIRECT(\"YL\"&ROW()),INDIRECT(\"YI\"&ROW()),INDIRECT(\"YH\"&ROW()),)),\"\"))";
            }
        }
    }
}
