/*
 * Builds the certificate details page in code rather than XAML. Every row binds to the page's
 * BindingContext through paths under Certificate. A Grid stacks the scrolling details and a
 * bottom-right remove button in the same cell, so the button floats over the list.
 */
using Melsano.WebPkiApp.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melsano.WebPkiApp.Views
{
	public partial class CertificateDetailsPage : ContentPage
	{
		public CertificateDetailsPage ()
		{
			InitializeComponent ();
		}

		/// <summary>
		/// The expired banner and the rows are added in display order; the Issuer row keeps the
		/// default value style.
		/// </summary>
		private void InitializeComponent()
		{
			this.SetBinding(Page.TitleProperty, "Title");

			var details = new StackLayout();

			var expiredPanel = new StackLayout {
				Padding = new Thickness(0, 10),
				BackgroundColor = (Color)GetResource("ColorDanger"),
			};
			expiredPanel.SetBinding(VisualElement.IsVisibleProperty, "Certificate.IsExpired");
			expiredPanel.Children.Add(new Label {
				Text = AppResources.Expired,
				Style = (Style)GetResource("DetailsItemStyle"),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				TextColor = Color.White,
			});
			details.Children.Add(expiredPanel);

			details.Children.Add(CreateDetailsItem(AppResources.Subject, "Certificate.SubjectDisplayName", true, true));
			details.Children.Add(CreateDetailsItem(AppResources.Issuer, "Certificate.IssuerDisplayName", true, false));
			details.Children.Add(CreateDetailsItem("Email", "Certificate.Email", true, true));
			details.Children.Add(CreateDetailsItem(AppResources.Expiration, "Certificate.Validity.DateTime", false, true));
			details.Children.Add(CreateDetailsItem("CNPJ", "Certificate.PkiBrazilCnpj", true, true));
			details.Children.Add(CreateDetailsItem("Responsável", "Certificate.PkiBrazilResponsavel", true, true, "Certificate.PkiBrazilCnpj"));
			details.Children.Add(CreateDetailsItem("CPF", "Certificate.PkiBrazilCpf", true, true));
			details.Children.Add(CreateDetailsItem("RG", "Certificate.PkiBrazilRg", true, true));
			details.Children.Add(CreateDetailsItem("OAB", "Certificate.PkiBrazilOab", true, true));
			details.Children.Add(CreateDetailsItem("Identidad", "Certificate.PkiSouthAmericaCI", true, true));
			details.Children.Add(CreateDetailsItem("RUC", "Certificate.PkiSouthAmericaRuc", true, true));
			details.Children.Add(CreateDetailsItem("CUIL", "Certificate.PkiArgentinaCuil", true, true));
			details.Children.Add(CreateDetailsItem("CUIT", "Certificate.PkiArgentinaCuit", true, true));

			var scroll = new ScrollView {
				VerticalOptions = LayoutOptions.Fill,
				Content = details,
			};

			var removeButton = new StackLayout {
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.End,
				Margin = new Thickness(0, 0, 20, 30),
				Padding = new Thickness(10),
			};
			var removeTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			removeTap.Tapped += RemoveCertificate_Clicked;
			removeButton.GestureRecognizers.Add(removeTap);
			removeButton.Children.Add(new Label {
				Text = "\uE872",
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				FontFamily = (string)GetResource("MaterialIconsRegular"),
				HorizontalOptions = LayoutOptions.Center,
			});
			removeButton.Children.Add(new Label {
				Text = AppResources.Remove,
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				HorizontalOptions = LayoutOptions.Center,
			});

			var grid = new Grid();
			grid.Children.Add(scroll);
			grid.Children.Add(removeButton);

			Content = grid;
		}

		/// <summary>
		/// Builds one label/value row bound to the page's BindingContext. With hideWhenEmpty, the
		/// row hides when the bound string is empty; visibilityPath lets a row follow another
		/// field, e.g. Responsável shows only when a CNPJ is present.
		/// </summary>
		private static StackLayout CreateDetailsItem(string labelText, string valuePath, bool hideWhenEmpty, bool styleValue, string visibilityPath = null)
		{
			var item = new StackLayout { Padding = new Thickness(10, 5) };
			if (hideWhenEmpty) {
				// Resource lookups go through GetResource, so a missing StringNotEmpty entry fails
				// when the page is built.
				var converter = (IValueConverter)GetResource("StringNotEmpty");
				// Visibility follows visibilityPath when it is given. The value itself always
				// comes from valuePath.
				item.SetBinding(VisualElement.IsVisibleProperty, new Binding(visibilityPath ?? valuePath, converter: converter));
			}

			item.Children.Add(new Label {
				Text = labelText,
				Style = (Style)GetResource("DetailsItemLabelStyle"),
			});

			var value = new Label();
			value.SetBinding(Label.TextProperty, valuePath);
			if (styleValue) {
				value.Style = (Style)GetResource("DetailsItemStyle");
			}
			item.Children.Add(value);

			return item;
		}

		private static object GetResource(string key)
		{
			// Throws KeyNotFoundException if the key is absent from application resources.
			return Application.Current.Resources[key];
		}
	}
}
