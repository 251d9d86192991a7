/*
 * Dialog content component for the terms of service with no fields or behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class TermsOfServiceDialogContent: MonoBehaviour
    {
    }
}
