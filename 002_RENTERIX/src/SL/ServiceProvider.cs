using Microsoft.Extensions.DependencyInjection;
using TCADCATCOMDE.SL;

namespace RENTERIX.SL
{
    public class ServiceProvider
    {
        public void Register()
        {
        }

    }

}
