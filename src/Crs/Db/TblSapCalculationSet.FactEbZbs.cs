/*
 * Adds fixed Guid ids to TblSapCalculationSet for classifying well costs. Грп, Оборудование and
 * ПодготовкаПлощадки stand apart from the service ids, which carry their complex as a name prefix:
 * Бурение, ПодКлюч, Вмр, Освоение or Грп. As members of the same partial class they sit beside
 * Dn7Categories and IsDn7Item, which work with the Бурение, Освоение and Вмр complex ids. The
 * fields are static readonly and are set when the class is first initialised.
 */
using System;

namespace Crs.Db
{
	public partial class TblSapCalculationSet
	{
		/// <summary>Комплексы услуг и услуги, по которым отчет Факт ЭБ и ЗБС раскладывает затраты скважины.</summary>
		public static readonly Guid Грп = new Guid("7C1E2D30-4A5B-4C6D-8E9F-000000000004");
		/// <summary>
		/// Dn7Categories names Бурение, Освоение and Вмр, and none of Грп, Оборудование or
		/// ПодготовкаПлощадки.
		/// </summary>
		public static readonly Guid Оборудование = new Guid("7C1E2D30-4A5B-4C6D-8E9F-000000000005");
		public static readonly Guid ПодготовкаПлощадки = new Guid("7C1E2D30-4A5B-4C6D-8E9F-000000000006");

		/// <summary>
		/// Four separate drilling-contractor ids follow, ordinary and turnkey, each for wells and
		/// for ЗБС; a check on one does not match the other three, so code that wants all
		/// contractor drilling costs has to list all four.
		/// </summary>
		public static readonly Guid БурениеПодрядчикПоБурению = new Guid("7E3F4050-9C6D-4E7F-B021-000000000001");
		public static readonly Guid БурениеПодрядчик_по_бурению_под_ключ = new Guid("7E3F4050-9C6D-4E7F-B021-000000000002");
		public static readonly Guid БурениеПодрядчик_ЗБС = new Guid("7E3F4050-9C6D-4E7F-B021-000000000003");
		public static readonly Guid БурениеПодрядчик_ЗБС_под_ключ = new Guid("7E3F4050-9C6D-4E7F-B021-000000000004");
		public static readonly Guid БурениеАвиэс = new Guid("7E3F4050-9C6D-4E7F-B021-000000000005");
		public static readonly Guid БурениеУслугиПоВырезкеокна = new Guid("7E3F4050-9C6D-4E7F-B021-000000000006");
		public static readonly Guid БурениеНнбТелеметрия = new Guid("7E3F4050-9C6D-4E7F-B021-000000000007");
		public static readonly Guid БурениеГис = new Guid("7E3F4050-9C6D-4E7F-B021-000000000008");
		public static readonly Guid БурениеГти = new Guid("7E3F4050-9C6D-4E7F-B021-000000000009");
		public static readonly Guid БурениеЦементирование = new Guid("7E3F4050-9C6D-4E7F-B021-000000000010");
		public static readonly Guid БурениеРастворноеСопровождение = new Guid("7E3F4050-9C6D-4E7F-B021-000000000011");
		public static readonly Guid БурениеДолотноеСопровождение = new Guid("7E3F4050-9C6D-4E7F-B021-000000000012");
		public static readonly Guid БурениеКерноотбор = new Guid("7E3F4050-9C6D-4E7F-B021-000000000013");
		/// <summary>
		/// A drilling service id, distinct both from the Оборудование id and from the Грп services
		/// despite the shared subject.
		/// </summary>
		public static readonly Guid БурениеОборудованиеМгрп = new Guid("7E3F4050-9C6D-4E7F-B021-000000000014");
		public static readonly Guid БурениеПодвескаХвостовика = new Guid("7E3F4050-9C6D-4E7F-B021-000000000015");
		public static readonly Guid БурениеПеревозкаХранениеУтилизация = new Guid("7E3F4050-9C6D-4E7F-B021-000000000016");
		/// <summary>
		/// There are three supervision ids: this one, ОсвоениеПодрядчикПоСупервайзингу and
		/// ГрпСупервайзинг, one under each prefix.
		/// </summary>
		public static readonly Guid БурениеПодрядчикПоСупервайзингу = new Guid("7E3F4050-9C6D-4E7F-B021-000000000017");
		/// <summary>
		/// The drilling material (МТО) services follow; their names mix camel case and underscores,
		/// as in БурениеМтоОбсТрубаИОснастка and БурениеМТО_Цемент, so a search by one spelling
		/// misses the other.
		/// </summary>
		public static readonly Guid БурениеМтоОбсТрубаИОснастка = new Guid("7E3F4050-9C6D-4E7F-B021-000000000018");
		public static readonly Guid БурениеМТО_ДизТопливо = new Guid("7E3F4050-9C6D-4E7F-B021-000000000019");
		public static readonly Guid БурениеМТО_Цемент = new Guid("7E3F4050-9C6D-4E7F-B021-000000000020");
		public static readonly Guid БурениеМТО_Протектор = new Guid("7E3F4050-9C6D-4E7F-B021-000000000021");
		public static readonly Guid БурениеМТО_Галит = new Guid("7E3F4050-9C6D-4E7F-B021-000000000022");
		public static readonly Guid БурениеМТО_НефтьНаТехничекиеНужды = new Guid("7E3F4050-9C6D-4E7F-B021-000000000023");
		public static readonly Guid БурениеМТО_ТЗР = new Guid("7E3F4050-9C6D-4E7F-B021-000000000024");
		/// <summary>
		/// Transport paid by the customer is split into separate air and water service ids.
		/// </summary>
		public static readonly Guid БурениеАвиаПеревозкиЗаСчетЗаказчика = new Guid("7E3F4050-9C6D-4E7F-B021-000000000025");
		public static readonly Guid БурениеВодныеПеревозкиЗаСчетЗаказчика = new Guid("7E3F4050-9C6D-4E7F-B021-000000000026");
		public static readonly Guid БурениеКонсультационные_услуги_НТЦ = new Guid("7E3F4050-9C6D-4E7F-B021-000000000027");
		public static readonly Guid БурениеЭкологическиеПлатежиВБюджет = new Guid("7E3F4050-9C6D-4E7F-B021-000000000028");
		public static readonly Guid БурениеПроектная_документация = new Guid("7E3F4050-9C6D-4E7F-B021-000000000029");
		/// <summary>
		/// These turnkey ids differ from БурениеГис and БурениеКерноотбор above, so turnkey costs
		/// of the same kind are not matched by the drilling ids.
		/// </summary>
		public static readonly Guid ПодКлючПрочие_ГИС = new Guid("7E3F4050-9C6D-4E7F-B021-000000000030");
		public static readonly Guid ПодКлючКерноотбор = new Guid("7E3F4050-9C6D-4E7F-B021-000000000031");
		/// <summary>
		/// Four services carry the Вмр prefix, each with its own id.
		/// </summary>
		public static readonly Guid ВмрМобилизация = new Guid("7E3F4050-9C6D-4E7F-B021-000000000032");
		public static readonly Guid ВмрПереезд = new Guid("7E3F4050-9C6D-4E7F-B021-000000000033");
		public static readonly Guid ВмрПередвижки = new Guid("7E3F4050-9C6D-4E7F-B021-000000000034");
		public static readonly Guid ВмрДемонтаж = new Guid("7E3F4050-9C6D-4E7F-B021-000000000035");
		/// <summary>
		/// Ten services carry the Освоение prefix, among them its own supervision id and four МТО
		/// lines.
		/// </summary>
		public static readonly Guid ОсвоениеКРС_ГТМ = new Guid("7E3F4050-9C6D-4E7F-B021-000000000036");
		public static readonly Guid ОсвоениеОсвоениеСкважинСтруйнымиНасосами = new Guid("7E3F4050-9C6D-4E7F-B021-000000000037");
		public static readonly Guid ОсвоениеУслугиПоГлушениюПриготовлениюРаствораГлушенияТчРастворПромывкеОпз = new Guid("7E3F4050-9C6D-4E7F-B021-000000000038");
		public static readonly Guid ОсвоениеСтоимостьГисПриОсвоенииВключаяПерфорацию = new Guid("7E3F4050-9C6D-4E7F-B021-000000000039");
		public static readonly Guid ОсвоениеЗатратыНаГнкт = new Guid("7E3F4050-9C6D-4E7F-B021-000000000040");
		public static readonly Guid ОсвоениеПодрядчикПоСупервайзингу = new Guid("7E3F4050-9C6D-4E7F-B021-000000000041");
		public static readonly Guid ОсвоениеМтоЖидкостьДляГлушения = new Guid("7E3F4050-9C6D-4E7F-B021-000000000042");
		public static readonly Guid ОсвоениеМтоКислотаСоляная = new Guid("7E3F4050-9C6D-4E7F-B021-000000000043");
		public static readonly Guid ОсвоениеМтоПакер = new Guid("7E3F4050-9C6D-4E7F-B021-000000000044");
		public static readonly Guid ОсвоениеМтоТзр = new Guid("7E3F4050-9C6D-4E7F-B021-000000000045");
		/// <summary>
		/// ГрпГрп is a service id whose value differs from the Грп id above, so the two cannot
		/// stand in for each other.
		/// </summary>
		public static readonly Guid ГрпГрп = new Guid("7E3F4050-9C6D-4E7F-B021-000000000046");
		public static readonly Guid ГрпСупервайзинг = new Guid("7E3F4050-9C6D-4E7F-B021-000000000047");
		/// <summary>
		/// Quartz sand and proppant cost are separate ids, so a total of fracturing materials has
		/// to include both.
		/// </summary>
		public static readonly Guid ГрпМтоКварцевыйПесок = new Guid("7E3F4050-9C6D-4E7F-B021-000000000048");
		public static readonly Guid ГрпСтоимостьПроппанта = new Guid("7E3F4050-9C6D-4E7F-B021-000000000049");
	}
}
