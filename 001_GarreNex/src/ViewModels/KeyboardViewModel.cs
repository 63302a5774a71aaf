/*
 * Adds no state or behaviour; it only passes the service provider to the base.
 */
using System;

namespace GarreNex.ViewModels;

public class KeyboardViewModel : BaseViewModel
{
    public KeyboardViewModel(IServiceProvider serviceProvider) : base(serviceProvider)
    {

    }
}
