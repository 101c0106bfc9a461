/*
 * Declares an empty MonoBehaviour in the Billing namespace; it has no fields or methods.
 */
using UnityEngine;

namespace Billing
{
    public class IAPiOSBilling : MonoBehaviour
    {
    }
}
