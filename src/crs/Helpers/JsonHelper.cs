using Newtonsoft.Json;

namespace crs.Helpers
{
	public static class JsonHelper
	{
		/// <summary>Объект в форматированном JSON (для журнала).</summary>
		public static string FormatJson(object value)
		{
			return JsonConvert.SerializeObject(value, Formatting.Indented);
		}
	}
}
