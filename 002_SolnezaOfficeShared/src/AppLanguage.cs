/*
 * The two interface languages that LocalizationService can choose between; French is zero.
 */
namespace Solneza.Office.Shared;

public enum AppLanguage
{
    Fr = 0,
    En = 1,
}
