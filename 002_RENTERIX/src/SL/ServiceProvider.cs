/*
 * Defines ServiceProvider, whose Register method has an empty body and registers nothing.
 */
using Microsoft.Extensions.DependencyInjection;
using TCADCATCOM.SL;

namespace RENTERIX.SL
{
    public class ServiceProvider
    {
        public void Register()
        {
        }

    }

}
