/*
 * Holds two public static string values shared across the configuration namespace.
 */
namespace zenviFen.Config
{
  class REG_STRINGS
  {
    public static string REG_STR_ZalmeDor                =   "ZalmeDor";
    public static string REG_STR_oXCentali              =   "zenviFen";
   }
}
