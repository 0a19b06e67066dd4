/*
 * Looks up a scanned remnant code and, on confirmation, moves one unit of that remnant out of
 * stock (pickup) or into stock (deposit). A value written to the bound inputValue runs
 * processInput, which calls RDataService.SearchQrRemnant; a match is kept in currRecord.
 * ConfirmOperation then passes currRecord to RemnantsMovMag with -1 or +1. Messages are built as
 * HTML strings and rendered raw through MarkupString, so record fields and scanned text are
 * HTML-encoded first. Three seconds after a confirmation the state is cleared and focus returns to
 * the code input.
 */
using REMAN.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.JSInterop;
using TALMEVEX.Data.DbModels;
using System.Net;

namespace REMAN.Components
{
    /// <summary>
    /// Code-Behind for CodeReader.razor
    /// </summary>
    public partial class CodeReader : ComponentBase
    {
        [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; }
        /// <summary>
        /// Lettura utente corrente
        /// </summary>
        protected string currUserId
        {
            // Blocks on the authentication task. It returns "" when there is no user or identity,
            // "N.A." for an unauthenticated user, and otherwise the identity name or "".
            get
            {
                string setAnsw = "";
                var authState = AuthStateProvider.GetAuthenticationStateAsync().Result;
                var au = authState.User;
                if (au != null && au.Identity != null)
                {
                    if (au.Identity.IsAuthenticated)
                    {
                        setAnsw = au.Identity.Name ?? "";
                    }
                    else
                    {
                        setAnsw = "N.A.";
                    }
                }
                return setAnsw;
            }
        }

        [Inject] private RDataService DataService { get; set; }

        [Inject] private IJSRuntime? JSRuntime { get; set; }

        /// <summary>
        /// Clears the current record, both messages and the last command, so a new scan is needed
        /// before another confirmation; the 1 ms delay only yields.
        /// </summary>
        private async Task ReloadData()
        {
            currRecord = null;
            alertMessage = "";
            lastMessage = "";
            lastCmd = "";
            await Task.Delay(1);
        }

        /// <summary>
        /// Conferma operazione di prelievo/deposito
        /// </summary>
        /// <returns></returns>
        protected async Task ConfirmOperation()
        {
            // Both parameters default to true, and IsPickup is tested first, so it wins: the
            // result is -1. It is +1 only when IsPickup is false and IsDeposit is true. With both
            // false it stays 0 and nothing happens.
            int qtyMov = 0;
            if(IsPickup)
            {
                qtyMov = -1;
            } else if(IsDeposit)
            {
                qtyMov = +1;
            }
            if(qtyMov != 0) {
                // rileggo record a DB
                if(currRecord != null)
                {
                    // The user name comes from currUserId. The service re-reads the record and
                    // refuses a move that would take the available quantity below zero.
                    var moved = await DataService.RemnantsMovMag(currRecord, currUserId, qtyMov);
                    alertMessage = "";
                    lastCmd = "";
                    if (!moved)
                    {
                        // nothing written (no stock left or a DB error): no confirmation
                        alertMessage = $"Error: code {WebUtility.HtmlEncode(currRecord.RemDtmx)} not moved";
                        lastMessage = "";
                    }
                    else if (currRecord.MaterialNav != null)
                    {
                        // With a pickup the text reads "-1 x …", followed by the dimensions with
                        // three decimals each.
                        lastMessage = $"<h4>Operation Confirmed!</h4><b>{qtyMov} x {WebUtility.HtmlEncode(currRecord.MaterialNav.MatExtCode.ToString())}</b> {WebUtility.HtmlEncode(currRecord.MaterialNav.MatDesc)} <div class=\"small\">{currRecord.LMm:N3}x{currRecord.WMm:N3}x{currRecord.TMm:N3}</div>";
                    } else
                    {
                        lastMessage = $"<h4>Operation Confirmed!</h4><b>{qtyMov} x ND</b> ??? <div class=\"small\">{currRecord.LMm:N3}x{currRecord.WMm:N3}x{currRecord.TMm:N3}</div>";
                    }
                }
                // The short yield plus StateHasChanged renders the confirmation before the
                // three-second wait; without it the message would not show until the reset.
                await Task.Delay(1);
                StateHasChanged();
                // delay 3 secondi prima di reset x lasciare testo evidenza...
                await Task.Delay(3000);
                await ReloadData();
                await SetFocusAsync();
            }
        }

        #region Refresh e gestione input

        /// <summary>
        /// Focus is set only after the first render, because the CodeInput element reference is
        /// bound only once the element exists.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await SetFocusAsync();
            }
        }

        protected override async Task OnInitializedAsync()
        {
            await ReloadData();
        }

        /// <summary>
        /// Oggetto x binding input automatico
        /// </summary>
        private string inputValue 
        { 
            // The getter always returns "", so the input field is emptied after each scan.
            get => "";
            // The setter waits on Task.Run, so the lookup finishes before the binding returns.
            // Input is trimmed before lookup.
            set
            {
                var task = Task.Run(async () =>
                {
                    await processInput(value.Trim());
                });
                task.Wait();
            }
        }

        protected async Task processInput(string newVal)
        {
            // SE barcode ricevuto --> cerco a DB
            processing = true;
            
            alertMessage = "";
            lastMessage = "";
            // SearchQrRemnant returns an empty model instead of null when the code is unknown.
            RemnantsModel rawData = await DataService.SearchQrRemnant(newVal);
            // The MatID and exact RemDtmx checks reject that empty model and any record whose code
            // is not exactly the scanned text.
            if (rawData != null && rawData.MatID > 0 && rawData.RemDtmx == newVal)
            {
                currRecord = rawData;
                lastCmd = newVal;
                if (rawData.MaterialNav != null)
                {
                    lastMessage = $"<b>{WebUtility.HtmlEncode(rawData.MaterialNav.MatExtCode.ToString())}</b> {WebUtility.HtmlEncode(rawData.MaterialNav.MatDesc)} <div class=\"small\">{rawData.LMm:N3}x{rawData.WMm:N3}x{rawData.TMm:N3}</div>";
                } else
                {
                    lastMessage = $"<b>ND</b> ??? <div class=\"small\">{rawData.LMm:N3}x{rawData.WMm:N3}x{rawData.TMm:N3}</div>";
                }
            } else
            {
                // no found...
                alertMessage = $"Error: code " + WebUtility.HtmlEncode(newVal) + " not valid / not found";
                // currRecord is not cleared here, so it keeps the previous match.
                lastCmd = "";
            }
            processing = false;
        }

        /// <summary>
        /// Used to drop the current scan and put the cursor back in the input.
        /// </summary>
        protected async Task Reset()
        {
            await ReloadData();
            await SetFocusAsync();
        }
       
        // handle tastiera/focus ...
        ElementReference CodeInput;

        /// <summary>
        /// Metodo x ricevere il focus
        /// </summary>
        /// <returns></returns>
        public async Task SetFocusAsync()
        {
            // recupera focus
            await REMAN.Data.JsFunctions.FocusAsync(CodeInput, JSRuntime);
        }

        #endregion

        #region Fields

        /// <summary>
        /// Rendered without encoding, which is why every inserted value is encoded where the string
        /// is built.
        /// </summary>
        MarkupString alertMsg => (MarkupString)alertMessage;

        MarkupString lastMsg => (MarkupString)lastMessage;

        private RemnantsModel? currRecord;

        /// <summary>
        /// True only while processInput awaits the lookup.
        /// </summary>
        private bool processing = false;

        private string alertMessage = "";

        private string lastCmd = "";

        private string lastMessage = "";

        #endregion Fields

        #region Params

        [Parameter] public bool IsPickup { get; set; } = true;

        [Parameter] public bool IsDeposit { get; set; } = true;

        [Parameter] public string Title { get; set; } = "Pick/Deposit";
        #endregion

    }
}
