namespace MelvaDex.VelvaRex.MarkupExtensions
{
	using System;
	using MelvaDex.VelvaRex.Resources;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	/// <summary>
	/// Returns the AppResources text for the key in Text, in the resources' culture; a key with no
	/// text returns the key itself. The service provider is not used, so code may pass null.
	/// </summary>
	[ContentProperty("Text")]
	public class TranslateExtension : IMarkupExtension
	{
		#region Properties

		public string Text
		{
			get;
			set;
		}

		#endregion

		#region Methods

		public object ProvideValue(IServiceProvider serviceProvider)
		{
			if (this.Text == null)
				return string.Empty;

			return AppResources.ResourceManager.GetString(this.Text, AppResources.Culture) ?? this.Text;
		}

		#endregion
	}
}
