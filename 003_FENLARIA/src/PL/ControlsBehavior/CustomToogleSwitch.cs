/*
 * Defines a CheckBox subclass that adds no members or behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace FENLARIA.PL.ControlsBehavior;

public class CustomToogleSwitch : CheckBox {
    public CustomToogleSwitch() {
    }
}
