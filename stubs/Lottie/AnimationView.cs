// Stand-in for Lottie.Forms.AnimationView (Com.Airbnb.Xamarin.Forms.Lottie, not served): the animation
// the computers page shows. There is no renderer here, so it only keeps the animation name and whether it plays.
using Xamarin.Forms;

namespace Lottie.Forms
{
	public class AnimationView : View
	{
		public static readonly BindableProperty AnimationProperty = BindableProperty.Create(nameof(Animation), typeof(string), typeof(AnimationView));

		public string Animation
		{
			get => (string)GetValue(AnimationProperty);
			set => SetValue(AnimationProperty, value);
		}

		public bool IsAnimating { get; private set; }

		public void PlayAnimation() => IsAnimating = true;

		public void StopAnimation() => IsAnimating = false;
	}
}
