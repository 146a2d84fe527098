/*
 * Three message severities, from INFO at 0 to ERROR at 2.
 */
namespace FENLARIA.PL.Models.Enums;

public enum Status
{    
    INFO,
    
    WARNING,
    
    ERROR
}
