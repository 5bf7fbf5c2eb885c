/*
 * Maps one table of state production plan figures from OIS. Its key has six parts, in the order
 * OM_1, PR_1, MS_1, PL_1, GG_1, DD_1, and the class summary lists six dimensions in the same
 * order, so each such combination has at most one row. All figures after the key are nullable
 * decimal or int columns, and the last column is a string.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Государственный план добычи OIS (usoi_int_n01.gosplan с 2013 года) по ДО, предприятию, месторождению, пласту, году и месяцу.</summary>
	[Table("CRS_ois_gosplan")]
	public class CRS_ois_gosplan : TblBase
	{
		/// <summary>
		/// OM_1 through PL_1 are strings while GG_1 and DD_1 are ints, so a filter on year and
		/// month compares numbers and the other four key parts are matched as text codes.
		/// </summary>
		[PrimaryKey(0), Column] public string OM_1 { get; set; }
		[PrimaryKey(1), Column] public string PR_1 { get; set; }
		[PrimaryKey(2), Column] public string MS_1 { get; set; }
		[PrimaryKey(3), Column] public string PL_1 { get; set; }
		/// <summary>
		/// Fixing the first four key parts and GG_1 leaves DD_1 as the only free key part, so such
		/// a query returns at most one row per DD_1 value.
		/// </summary>
		[PrimaryKey(4), Column] public int GG_1 { get; set; }
		[PrimaryKey(5), Column] public int DD_1 { get; set; }
		/// <summary>
		/// Figures are nullable decimals, so a missing figure stays null rather than zero; a SQL
		/// Sum over such a column skips nulls, and a sum over only nulls gives null.
		/// </summary>
		[Column] public decimal? DN_1 { get; set; }
		[Column] public decimal? DNP_1 { get; set; }
		[Column] public decimal? DNN_1 { get; set; }
		[Column] public decimal? DNM_1 { get; set; }
		/// <summary>
		/// Nullable DateTime and the only date-typed column in the table; a row may lack it.
		/// </summary>
		[Column] public DateTime? CHANGE_DATE { get; set; }
		/// <summary>
		/// Some count columns are int? and others, such as CNT_DOB_END_YEAR or CNT_DOB_OUT, are
		/// decimal?, so expressions that add them together need a conversion between the two types.
		/// </summary>
		[Column] public int? CNT_NEW_DOB { get; set; }
		[Column] public int? CNT_NEW_DOB_OPER { get; set; }
		[Column] public int? CNT_NEW_DOB_EXPL { get; set; }
		[Column] public decimal? AVG_DN_NEW { get; set; }
		[Column] public decimal? AVG_TR_NEW { get; set; }
		[Column] public decimal? CALC_TR_NEW { get; set; }
		[Column] public decimal? CNT_DOB_END_YEAR { get; set; }
		[Column] public decimal? CNT_INJ_END_YEAR { get; set; }
		[Column] public int? CNT_WRK_DOB_END_YEAR { get; set; }
		[Column] public int? CNT_MECH_SKV { get; set; }
		[Column] public int? FOND_INJ_END_YEAR { get; set; }
		[Column] public int? FOND_WRK_INJ_END_YEAR { get; set; }
		[Column] public decimal? AVG_WRK_QJ { get; set; }
		[Column] public decimal? AVG_WRK_CHNG_QJ { get; set; }
		[Column] public decimal? AVG_QJ_NEW { get; set; }
		[Column] public decimal? AVG_SO_WRK { get; set; }
		[Column] public decimal? AVG_SO_CHNG { get; set; }
		[Column] public decimal? AVG_SO_NEW { get; set; }
		[Column] public decimal? AVG_QN_WRK { get; set; }
		[Column] public decimal? AVG_QN_CHNG { get; set; }
		[Column] public decimal? AVG_QV_INJ { get; set; }
		[Column] public decimal? QJ { get; set; }
		[Column] public decimal? QJ_CHNG { get; set; }
		[Column] public decimal? QJ_NEW { get; set; }
		[Column] public decimal? QJ_MECH { get; set; }
		[Column] public decimal? QJ_NR { get; set; }
		[Column] public decimal? QN_NR { get; set; }
		[Column] public decimal? RA_INJ { get; set; }
		[Column] public decimal? RA_INJ_NR { get; set; }
		[Column] public decimal? COMP_INJ { get; set; }
		[Column] public decimal? COMP_INJ_NR { get; set; }
		[Column] public decimal? CNT_EXPL { get; set; }
		[Column] public decimal? K_EXPL_N { get; set; }
		[Column] public decimal? K_EXPL_INJ { get; set; }
		[Column] public decimal? K_USED_N { get; set; }
		[Column] public decimal? K_USED_INJ { get; set; }
		[Column] public decimal? QJ_PL_YEAR { get; set; }
		[Column] public decimal? QJ_PL_NR { get; set; }
		[Column] public decimal? QG_YEAR { get; set; }
		[Column] public decimal? QG_NR { get; set; }
		[Column] public decimal? GF { get; set; }
		[Column] public decimal? TR_NEW { get; set; }
		[Column] public decimal? TR_CHNG { get; set; }
		[Column] public decimal? TR_INJ { get; set; }
		[Column] public decimal? QN_CHNG_OLD { get; set; }
		[Column] public decimal? QN_CHNG { get; set; }
		[Column] public decimal? POW_NEW { get; set; }
		[Column] public decimal? SHIFT_MECH { get; set; }
		[Column] public decimal? TR_NEW_CHNG { get; set; }
		[Column] public decimal? CNT_NEW_YEAR { get; set; }
		[Column] public decimal? CNT_NEW_OUT { get; set; }
		[Column] public decimal? QN_DOWN { get; set; }
		[Column] public decimal? QN_DOWN_SO { get; set; }
		[Column] public decimal? QN_DOWN_QJ { get; set; }
		[Column] public decimal? QN_DOWN_FOND { get; set; }
		[Column] public decimal? CNT_EXPL_IN { get; set; }
		[Column] public decimal? CNT_EXPL_OUT { get; set; }
		[Column] public decimal? CNT_DOB_OUT { get; set; }
		[Column] public decimal? CALC_QN_NEW { get; set; }
		[Column] public decimal? CALC_QN_CHNG { get; set; }
		[Column] public decimal? CHNG_QN_CHNG { get; set; }
		[Column] public decimal? PER_CHNG_QN { get; set; }
		/// <summary>
		/// These three counts are int? while the neighbouring counts are decimal?, the same mix of
		/// types as above.
		/// </summary>
		[Column] public int? CNT_INJ_OUT { get; set; }
		[Column] public int? CNT_DOB_INJ_OUT { get; set; }
		[Column] public int? CNT_INJ_IN { get; set; }
		[Column] public decimal? BEG_REC_RES { get; set; }
		[Column] public decimal? BEG_BAL_RES { get; set; }
		[Column] public decimal? KOEFF_NI { get; set; }
		[Column] public decimal? SEL_APP_ZAP { get; set; }
		[Column] public decimal? RATE_SEL_APP_ZAP { get; set; }
		[Column] public decimal? RATE_CUR_APP_ZAP { get; set; }
		[Column] public decimal? AVG_DEPTH_HOLE { get; set; }
		[Column] public decimal? DRILL_EXPL { get; set; }
		[Column] public decimal? DRILL_EXPL_OIL { get; set; }
		[Column] public decimal? DRILL_EXPL_OTHERS { get; set; }
		[Column] public decimal? CNT_DOB { get; set; }
		[Column] public decimal? PROST_CHNG { get; set; }
		[Column] public decimal? CNT_N_PROST { get; set; }
		[Column] public decimal? CNT_N_BD { get; set; }
		[Column] public decimal? CNT_N_OSV { get; set; }
		[Column] public decimal? CNT_N_KONS { get; set; }
		[Column] public decimal? CNT_NAG_D { get; set; }
		[Column] public decimal? CNT_NAG_PROST { get; set; }
		[Column] public decimal? CNT_NAG_BD { get; set; }
		[Column] public decimal? CNT_NAG_OSV { get; set; }
		[Column] public decimal? CNT_NAG_KONS { get; set; }
		[Column] public decimal? CNT_GAZ_D { get; set; }
		[Column] public decimal? CNT_GAZ_PROST { get; set; }
		[Column] public decimal? CNT_GAZ_BD { get; set; }
		[Column] public decimal? CNT_GAZ_OSV { get; set; }
		[Column] public decimal? CNT_GAZ_KONS { get; set; }
		[Column] public decimal? CNT_VOD { get; set; }
		[Column] public decimal? CNT_POGL { get; set; }
		[Column] public decimal? CNT_LIKV { get; set; }
		[Column] public decimal? CNT_KONTR { get; set; }
		[Column] public decimal? CNT_KONS { get; set; }
		/// <summary>
		/// The only text column outside the key, and like the other non-key values it can be null.
		/// </summary>
		[Column] public string ST2_1 { get; set; }
	}
}
