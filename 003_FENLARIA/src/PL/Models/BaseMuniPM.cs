/*
 * Abstract observable base shared by the municipal code and data models.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace FENLARIA.PL.Models
{
    public abstract class BaseMuniPM : ObservableObject
    {
    }
}
