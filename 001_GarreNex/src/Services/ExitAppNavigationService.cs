/*
 * Holds the App instance passed in at construction; the parameterless Navigate throws an Exception
 * with the message "ExitAppServ" and the array overload throws NotSupportedException.
 */
using GarreNex.Store;
using GarreNex.ViewModels;
using System;

namespace GarreNex.Services
{
    public class ExitAppNavigationService : INavigationService
    {
        App _application;
        public ExitAppNavigationService(App app)
        {
            _application = app;
        }

        public void Navigate()
        {
            throw new Exception("ExitAppServ");
        }

        public void Navigate(object[] parameter)
        {
            throw new NotSupportedException();
        }
    }
}
