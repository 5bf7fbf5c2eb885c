/*
 * DN-7 subtype codes, one enum for horizontal wells and one for directional ones, with Russian
 * display names. The same number means different subtypes in the two enums, for example 2 is
 * YuraPilot here but Bazen for directional wells, so a code has to be read with its enum.
 */
using System.ComponentModel.DataAnnotations;

namespace crs
{
	/// <summary>Подтип горизонтальной скважины по ДН-7 (CRS_smb_well.dn7CodeActual при profileType 0): четный код - с пилотным стволом, нечетный - без.</summary>
	public enum Dn7GsEnum
	{
		/// <summary>
		/// Codes come in pairs: code / 2 picks the formation group and code % 2 the pilot flag, so
		/// 13 gives group 6 and 1, without pilot.
		/// </summary>
		[Display(Name = "ГС с пилотным стволом")] Pilot = 0,
		[Display(Name = "ГС без пилотного ствола")] NoPilot = 1,
		[Display(Name = "ГС Юра с пилотным стволом")] YuraPilot = 2,
		[Display(Name = "ГС Юра без пилотного ствола")] YuraNoPilot = 3,
		[Display(Name = "ГС Баженовская свита с пилотным стволом")] BazenPilot = 4,
		[Display(Name = "ГС Баженовская свита без пилотного ствола")] BazenNoPilot = 5,
		[Display(Name = "ГС Палеозой с пилотным стволом")] PaleozPilot = 6,
		[Display(Name = "ГС Палеозой без пилотного ствола")] PaleozNoPilot = 7,
		/// <summary>
		/// Multilateral codes 8 and 9 have no MGRP counterpart; 18 and 19 are not defined.
		/// </summary>
		[Display(Name = "Многозабойная с пилотным стволом")] ZabPilot = 8,
		[Display(Name = "Многозабойная без пилотного ствола")] ZabNoPilot = 9,
		/// <summary>
		/// Adding 10 to codes 0-7 gives their MGRP version, for example YuraPilot 2 becomes
		/// MgrpYuraPilot 12.
		/// </summary>
		[Display(Name = "ГС с МГРП с пилотным стволом")] MgrpPilot = 10,
		[Display(Name = "ГС с МГРП без пилотного ствола")] MgrpNoPilot = 11,
		[Display(Name = "ГС с МГРП Юра с пилотным стволом")] MgrpYuraPilot = 12,
		[Display(Name = "ГС с МГРП Юра без пилотного ствола")] MgrpYuraNoPilot = 13,
		[Display(Name = "ГС с МГРП Баженовская свита с пилотным стволом")] MgrpBazenPilot = 14,
		[Display(Name = "ГС с МГРП Баженовская свита без пилотного ствола")] MgrpBazenNoPilot = 15,
		[Display(Name = "ГС с МГРП Палеозой с пилотным стволом")] MgrpPaleozPilot = 16,
		[Display(Name = "ГС с МГРП Палеозой без пилотного ствола")] MgrpPaleozNoPilot = 17,
	}

	/// <summary>Подтип наклонно-направленной скважины по ДН-7 (CRS_smb_well.dn7CodeActual при profileType 1).</summary>
	public enum Dn7NnsEnum
	{
		/// <summary>
		/// Directional codes have no pilot parity; codes 0-3 are the plain formations.
		/// </summary>
		[Display(Name = "ННС")] Nns = 0,
		[Display(Name = "ННС Юра")] Yura = 1,
		[Display(Name = "ННС Баженовская свита")] Bazen = 2,
		[Display(Name = "ННС Палеозой")] Paleoz = 3,
		/// <summary>
		/// Adding 4 to codes 0-3 gives the fractured version, for example Yura 1 becomes GrpYura 5.
		/// </summary>
		[Display(Name = "ННС с ГРП")] Grp = 4,
		[Display(Name = "ННС с ГРП Юра")] GrpYura = 5,
		[Display(Name = "ННС с ГРП Баженовская свита")] GrpBazen = 6,
		[Display(Name = "ННС с ГРП Палеозой")] GrpPaleoz = 7,
		/// <summary>
		/// Water wells are code 8 and sit outside the formation pattern.
		/// </summary>
		[Display(Name = "Водозаборная")] Water = 8,
	}
}
