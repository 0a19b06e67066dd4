using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace REMAN.Data
{
    public static class JsFunctions
    {
        /// <summary>
        /// Puts the focus on the element; nothing to do without a JS runtime
        /// </summary>
        public static async Task FocusAsync(ElementReference element, IJSRuntime? jsRuntime)
        {
            if (jsRuntime != null)
            {
                await element.FocusAsync();
            }
        }
    }
}
