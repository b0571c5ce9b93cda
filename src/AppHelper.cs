/*
 * Gives scripts one static call that passes straight to Application.Quit.
 */
using UnityEngine;

public static class AppHelper
{
    public static void Quit()
    {
        Application.Quit();
    }
}
