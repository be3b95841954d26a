/*
 * Empty component whose only member is the TAG string constant.
 */
using UnityEngine;

namespace SOLRETOR.UI
{
  public class MemorialServices : MonoBehaviour
  {
    public const string TAG = "Memorial services";
  }
}
