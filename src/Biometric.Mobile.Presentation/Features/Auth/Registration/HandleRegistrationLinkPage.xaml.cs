/*
 * Builds the page's XAML-defined controls, then makes the supplied view model the source its
 * bindings read from.
 */
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Biometric.Mobile.Presentation.Features.Auth.Registration;
using CommunityToolkit.Maui.Behaviors;

namespace Biometric.Mobile.Presentation.Features.Auth.Registration;

public partial class HandleRegistrationLinkPage : ContentPage
{
	/// <summary>
	/// Whatever constructs this page must pass the view model in.
	/// </summary>
	public HandleRegistrationLinkPage(HandleRegistrationLinkViewModel viewModel)
	{
		InitializeComponent();
		BindingContext = viewModel;
	}
}
