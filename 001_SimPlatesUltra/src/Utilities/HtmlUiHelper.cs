/*
 * Builds HTML fragments as strings for an embedded browser view. The fragments include two-column
 * tables of plates, airports, navaids and country flags, breadcrumb trails, info iframes, an
 * embedded PDF, and app and user info boxes. The table builders pass each item through
 * GetFlagCellMarkup, opening a row on even positions and closing it on odd ones, and take icon
 * file names from GetImageNameForPlate or GetImageNameForAirport. Clickable markup calls page
 * script functions by name with ids as arguments, so those names must match the script loaded with
 * the page. Version and user details come from UnlockManager.AppInfo.
 */
using System;
using System.Collections.Generic;
using SimPlatesUltra.Core;
using SimPlatesUltra.Core.Model;
using SimPlatesUltra.Core.Utilities.Unlock;

namespace SimPlatesUltra.Utilities
{
    internal class HtmlUiHelper
    {
        /// <summary>
        /// Chooses one of four icon names from two plate fields: whether it is downloaded, and
        /// whether isNewest is zero. Any non-zero isNewest counts as current. For example, a
        /// downloaded plate with isNewest 0 gets "iconAirplaneCheckedOld.png", and a plate that is
        /// not downloaded with isNewest 1 gets "iconAirplane.png".
        /// </summary>
        public static string GetImageNameForPlate(Plate plate, bool isLocked = false)
        {
            string imageNameForPlate = string.Empty;
            if (plate.bDownloaded)
            {
                if (plate.isNewest == 0)
                {
                    imageNameForPlate = "iconAirplaneCheckedOld.png";
                }
                else
                {
                    imageNameForPlate = "iconAirplaneChecked.png";
                }
            }
            else if (plate.isNewest == 0)
            {
                imageNameForPlate = "iconAirplaneOld.png";
            }
            else
            {
                imageNameForPlate = "iconAirplane.png";
            }
            return imageNameForPlate;
        }

        /// <summary>
        /// The navaid icon is the default; only an explicit isNavaid of false returns the airport
        /// icon.
        /// </summary>
        public static string GetImageNameForAirport(bool isNavaid = true, bool isLocked = false)
        {
            return (!isNavaid) ? "iconAirport.png" : "iconNavaid.png";
        }

        /// <summary>
        /// The whole cell's click runs clickHandlerName(arguments), so arguments must already be
        /// valid script argument text. For example, "this,42" produces onFlagClick(this,42). The
        /// image path is relative, resolved against ../../img/ from the page's location.
        /// </summary>
        public static string GetFlagCellMarkup(string clickHandlerName, string arguments, string fileName, string content, string cssClass = "tablePlatesCell")
        {
            return $"<td onclick='{clickHandlerName}({arguments});'>\n                                                <div>\n                                                    <div class='{cssClass}'>\n                                                        <img src='../../img/{fileName}' />\n                                                    </div>\n                                                    <div class='{cssClass}'>\n                                                        <span>{content}</span>\n                                                    </div>\n                                                </div>\n                                            </td>";
        }

        /// <summary>
        /// Uses the same click wiring as GetFlagCellMarkup but has no icon and is a div rather than
        /// a td, so it can sit outside a table, as in the airport breadcrumb.
        /// </summary>
        public static string GetTextElemMarkup(string clickHandlerName, string arguments, string content, string cssClass = "tablePlatesCell")
        {
            return $"<div onclick='{clickHandlerName}({arguments});'>\n                                                <div>                                                    \n                                                    <div class='{cssClass}'>\n                                                        <span>{content}</span>\n                                                    </div>\n                                                </div>\n                                            </div>";
        }

        /// <summary>
        /// A div variant of the flag cell with the 'Crumb' class and a fixed 24px icon, used for
        /// the flag entries of breadcrumb trails.
        /// </summary>
        public static string GetFlagElemMarkup(string clickHandlerName, string arguments, string fileName, string content, string cssClass = "tablePlatesCell")
        {
            return $"<div class='Crumb' onclick='{clickHandlerName}({arguments});'>\n                                                <div>\n                                                    <div class='{cssClass}'>\n                                                        <img style='width:24px;height:24px;' src='../../img/{fileName}' />\n                                                    </div>\n                                                    <div class='{cssClass}'>\n                                                        <span>{content}</span>\n                                                    </div>\n                                                </div>\n                                            </div>";
        }

        /// <summary>
        /// Lists the flags of selectedView whose display name begins with startsWith. The match is
        /// case-sensitive, an empty prefix matches every flag, and a null prefix throws. The
        /// counter starts at -1 and advances only on a match, so matches alternate between opening
        /// a row (positions 0, 2, ...) and closing it (positions 1, 3, ...), giving two flags per
        /// row.
        /// </summary>
        public static string GetCountriesByAlphabetHtml(ViewNames selectedView, string startsWith)
        {
            string content = "<table class=\"tablePlates\">";
            int i = -1;
            Flags flags = new Flags(selectedView);
            foreach (Flag flag in flags.ListEntry)
            {
                if (flags.GetName(flag.CountryId).StartsWith(startsWith))
                {
                    i++;
                    int odd = i % 2;
                    content += ((odd == 0) ? "<tr>" : string.Empty);
                    // Clicking passes the cell element and the country id to onFlagClick, for
                    // example onFlagClick(this,1234).
                    content += GetFlagCellMarkup("onFlagClick", "this," + flag.CountryId, flags.GetFlagPath(flag.CountryId), flags.GetName(flag.CountryId));
                    content += ((odd != 0) ? "</tr>" : string.Empty);
                }
            }
            content += "</table>";
            return content;
        }

        /// <summary>
        /// Cell order is ICAO, IATA, FAA, name, city and must stay in step with the header in
        /// GetAirportsTableHtml. A click passes the row and AIRPORTID.
        /// </summary>
        public static string GetAirportTableRowHtml(Airport airport)
        {
            return $"<tr onclick='onTableAirportRowClick(this, {airport.AIRPORTID});'>\n                                                <td>{airport.ICAOAirportID}</td><td>{airport.IATAAIRPORTID}</td><td>{airport.FAAAirportID}</td><td>{airport.strAirport}</td><td>{airport.City}</td></tr>";
        }

        /// <summary>
        /// Rows are appended in list order. An empty list still yields a table with a header and an
        /// empty body.
        /// </summary>
        public static string GetAirportsTableHtml(List<Airport> vecFilled)
        {
            string theadContent = "<tr><th style=\" width: 60px;\">ICAO</th><th style=\" width: 60px;\">IATA</th><th style=\" width: 60px;\">FAA</th><th>NAME</th><th>LOCATION</th></tr>";
            string tbodyContent = string.Empty;
            foreach (Airport airport in vecFilled)
            {
                tbodyContent += GetAirportTableRowHtml(airport);
            }
            return $"<table class=\"tableAirport\"><thead>{theadContent}</thead><tbody>{tbodyContent}</tbody></table>";
        }

        /// <summary>
        /// Builds a breadcrumb made of a first-letter crumb, an arrow, and then the country's flag
        /// crumb. Ids below 1000 are handled as states: the letter is fixed to "U", and the flag
        /// for 10199 is followed by an arrow and then the state's flag from FlagsStates, labelled
        /// with its abbreviation. For any other id, the letter is the uppercased first character of
        /// the name; for example, a name "Norway" gives "N", whose crumb calls
        /// updateByFirstLetter("N"). An empty country name makes Substring throw.
        /// </summary>
        public static string GetCrumbCountryByCountryIdHtml(int countryId, bool isFromAirport)
        {
            string crum = string.Empty;
            Flags flags = new Flags(SimPlatesHelper.SelectedMenuItem);
            FlagsStates stateFlags = new FlagsStates();
            // Initialize is called before stateFlags is used for the state branch's flag path
            // below.
            stateFlags.Initialize();
            string countryName = flags.GetName(countryId);
            string displayCountryName;
            if (countryId < 1000)
            {
                displayCountryName = "U";
            }
            else
            {
                displayCountryName = countryName.Substring(0, 1).ToUpperInvariant();
            }
            crum += "<div class='Crumb' style='float:left;margin-left:5px;' onclick='updateByFirstLetter(\"" + displayCountryName + "\");'><div class='tablePlatesCell'><span style='margin-left:5px;'>" + displayCountryName + "</span></div></div>";
            crum += "<div><img style='float: left; width: 8px; height: 12px; margin: 0 0 0 4px;' src='../../img/imgArrowNext.png' alt='imgArrowNext' /></div>";
            if (countryId < 1000)
            {
                crum += GetFlagElemMarkup("onFlagClick", "this," + 10199, flags.GetFlagPath(10199), flags.GetName(10199));
                crum += "<div><img style='float: left; width: 8px; height: 12px; margin: 0 0 0 4px;' src='../../img/imgArrowNext.png' alt='imgArrowNext' /></div>";
                crum += GetFlagElemMarkup("onFlagClick", "this," + countryId, stateFlags.GetFlagPath(countryId), flags.GetStateAbbr(countryId));
            }
            else
            {
                crum += GetFlagElemMarkup("onFlagClick", "this," + countryId, flags.GetFlagPath(countryId), countryName);
            }
            // When isFromAirport is true, the bare crumbs are returned so that
            // GetCrumbAirportsWithImageTableHtml can append its airport crumb and wrap everything
            // in one container.
            if (!isFromAirport)
            {
                return "<div style='overflow: hidden; width: 660px; display: table-row; float:left;'>" + crum + "</div>";
            }
            return crum;
        }

        /// <summary>
        /// Loads the airport by id and takes the first result; if FillByAirport returns an empty
        /// list, the indexer throws. cId is the country id the caller is showing. Each pair below
        /// swaps the airport's own country id for cId when cId is the newer-named counterpart, so
        /// the breadcrumb shows cId's flag. For example, with cId equal to Flags.UKId and an
        /// airport stored under Flags.GBId, the crumb uses UKId.
        /// </summary>
        public static string GetCrumbAirportsWithImageTableHtml(int airportId, int cId)
        {
            string crum = string.Empty;
            string airportAbbr = "<ul>";
            Airport airport = new Airports().FillByAirport(airportId)[0];
            // For CountryID 10199, the id comes from Flags.GetStateId(airport.State). That id then
            // takes the state branch of GetCrumbCountryByCountryIdHtml when it is below 1000.
            int countryId = ((airport.CountryID != 10199) ? airport.CountryID : Flags.GetStateId(airport.State));
            if (cId == Flags.UKId && countryId == Flags.GBId)
            {
                countryId = Flags.UKId;
            }
            else if (cId == Flags.MyanmarId && countryId == Flags.BurmaId)
            {
                countryId = Flags.MyanmarId;
            }
            else if (cId == Flags.TimorLeseteId && countryId == Flags.EastTimorId)
            {
                countryId = Flags.TimorLeseteId;
            }
            else if (cId == Flags.NorthMacedoniaId && countryId == Flags.MacedoniaId)
            {
                countryId = Flags.NorthMacedoniaId;
            }
            crum += GetCrumbCountryByCountryIdHtml(countryId, isFromAirport: true);
            crum += "<div><img style='float: left; width: 8px; height: 12px; margin: 0 0 0 4px;' src='../../img/imgArrowNext.png' alt='imgArrowNext' /></div>";
            // Each identifier is compared only with the one most recently added. For example, ICAO
            // "KABC", IATA "ABC" and FAA "ABC" list KABC and ABC, and the FAA id is skipped
            // because it equals the IATA id just added.
            string addedAirid = string.Empty;
            if (!string.IsNullOrWhiteSpace(airport.ICAOAirportID))
            {
                airportAbbr = airportAbbr + "<li>" + airport.ICAOAirportID + "</li>";
                addedAirid = airport.ICAOAirportID;
            }
            if (!string.IsNullOrWhiteSpace(airport.IATAAIRPORTID) && !(addedAirid == airport.IATAAIRPORTID))
            {
                airportAbbr = airportAbbr + "<li>" + airport.IATAAIRPORTID + "</li>";
                addedAirid = airport.IATAAIRPORTID;
            }
            if (!string.IsNullOrWhiteSpace(airport.FAAAirportID) && !(addedAirid == airport.FAAAirportID))
            {
                airportAbbr = airportAbbr + "<li>" + airport.FAAAirportID + "</li>";
            }
            airportAbbr += "</ul>";
            // The code list and airport name form one clickable text crumb that reopens the
            // airport through onTableAirportRowClick.
            crum += GetTextElemMarkup("onTableAirportRowClick", "this, " + airport.AIRPORTID, airportAbbr + "<span style='position:relative; top: 6px;margin: 0 0 0 6px;'>" + airport.strAirport + "</span>");
            // In the title attribute, &#10;&#13; become line breaks in the tooltip.
            string allDownLoad = "<a href=\"#\" onclick='onPlatesClick(" + airportId + ");' title=\"Click here to&#10;&#13;download all plates&#10;&by Airport\"><img src='../../img/imgArrow32.png' style=' height: 32px; width: 32px;'   /></a>";
            // The download link is floated right ahead of the breadcrumb container, and clicking
            // it calls onPlatesClick with the airport id.
            return "<div style='vertical-align: middle; padding: 0px display: block; float: right;'>" + allDownLoad + "</div> <div style='overflow: hidden; width: 660px; display: table-row; float:left;'>" + crum + "</div>";
        }

        /// <summary>
        /// Every airport gets the airport icon and is placed two per row by the same even/odd
        /// position rule as the other table builders; here every item counts because nothing is
        /// filtered out. A click passes the cell and AIRPORTID.
        /// </summary>
        public static string GetAirportsWithImageTableHtml(List<Airport> vecFilled)
        {
            int i = -1;
            string content = "<table class=\"tablePlates\">";
            bool isLocked = true;
            foreach (Airport airport in vecFilled)
            {
                isLocked = SimPlatesHelper.IsLockedCountry(airport.CountryID);
                i++;
                int odd = i % 2;
                content += ((odd == 0) ? "<tr>" : string.Empty);
                content += GetFlagCellMarkup("onTableAirportRowClick", "this, " + airport.AIRPORTID, GetImageNameForAirport(isNavaid: false, isLocked), airport.strAirport);
                content += ((odd != 0) ? "</tr>" : string.Empty);
            }
            content += "</table>";
            return content;
        }

        /// <summary>
        /// Builds each label as NAME followed by each non-empty value of IDENT, State and NAVT, in
        /// that order and separated by spaces. For example, NAME "ALPHA", IDENT "ABC", an empty
        /// State and NAVT "VOR" give "ALPHA ABC VOR " with a trailing space. A null field throws at
        /// its Length check.
        /// </summary>
        public static string GetNavaidsHtml(List<NavAid> vecNavaid)
        {
            bool isLocked = true;
            int i = -1;
            string content = "<table class=\"tablePlates\">";
            foreach (NavAid navaid in vecNavaid)
            {
                string navaidName = string.Empty;
                string extras = " ";
                if (navaid.IDENT.Length > 0)
                {
                    extras = extras + navaid.IDENT + " ";
                }
                if (navaid.State.Length > 0)
                {
                    extras = extras + navaid.State + " ";
                }
                if (navaid.NAVT.Length > 0)
                {
                    extras = extras + navaid.NAVT + " ";
                }
                navaidName = navaid.NAME + extras;
                isLocked = SimPlatesHelper.IsLockedCountry(navaid.CountryID);
                i++;
                int odd = i % 2;
                content += ((odd == 0) ? "<tr>" : string.Empty);
                // Navaid cells call onNavaidClick with the cell and NavaidId and always show the
                // navaid icon.
                content += GetFlagCellMarkup("onNavaidClick", "this, " + navaid.NavaidId, GetImageNameForAirport(isNavaid: true, isLocked), navaidName);
                content += ((odd != 0) ? "</tr>" : string.Empty);
            }
            content += "</table>";
            return content;
        }

        /// <summary>
        /// Lays plates out two per row. A click sends only PlateId to onPlateClick, unlike the
        /// other tables, which also pass the element. An empty list returns a no-match image
        /// instead of an empty table.
        /// </summary>
        public static string GetPlatesHtml(List<Plate> plates, bool isLocked = false)
        {
            string content = string.Empty;
            if (plates.Count > 0)
            {
                content = "<table class=\"tablePlates\">";
                int i = -1;
                foreach (Plate p in plates)
                {
                    i++;
                    int odd = i % 2;
                    content += ((odd == 0) ? "<tr>" : string.Empty);
                    content += GetFlagCellMarkup("onPlateClick", p.PlateId.ToString(), GetImageNameForPlate(p, isLocked), p.DESCRIPTION);
                    content += ((odd != 0) ? "</tr>" : string.Empty);
                }
                content += "</table>";
                return content;
            }
            return "<img src='../../img/imgNomatch-plates.png' alt='Airport Info' />";
        }

        /// <summary>
        /// Any failure during the lookup, such as an id with no airport making the [0] index throw,
        /// is caught, and the empty string is returned. Callers therefore get empty text rather
        /// than an exception.
        /// </summary>
        internal static string GetAirportInfoHtmlByAirportId(int airportId)
        {
            string htmlEmbeddedViewer = string.Empty;
            try
            {
                Airport airport = new Airports().FillByAirport(airportId)[0];
                // The airport's URL is loaded into a borderless iframe that fills its container.
                htmlEmbeddedViewer = $"<iframe src=\"{airport.URL}\" style=\"border: none; width: 100%; height: 100%;\"></iframe>";
            }
            catch
            {
            }
            return htmlEmbeddedViewer;
        }

        /// <summary>
        /// Wraps the navaid's URL in the same full-size iframe. A null navaid throws inside the try
        /// block, so the method returns an empty string.
        /// </summary>
        internal static string GetNavaidInfoHtml(NavAid navaid)
        {
            string htmlEmbeddedViewer = string.Empty;
            try
            {
                htmlEmbeddedViewer = $"<iframe src=\"{navaid.URL}\" style=\"border: none; width: 100%; height: 100%;\"></iframe>";
            }
            catch
            {
            }
            return htmlEmbeddedViewer;
        }

        /// <summary>
        /// The caller passes raw base64 PDF bytes only, because the data URI prefix is added here.
        /// The markup fills its container.
        /// </summary>
        internal static string GetPdfEmbeddedHtml(string pdfAsBase64String)
        {
            return $"<embed src=\"data:application/pdf;base64,{pdfAsBase64String}\" style=\"width: 100%; height: 100%; z-index: 100 !important; border: 0px none;\">";
        }

        /// <summary>
        /// Each version row ends with either a LATEST label or a clickable UPDATE. spUpdate is a
        /// plain string rather than an interpolated one, so its {0} (the onclick script) and {1}
        /// (the label) stay in place for string.Format. Data updates call onUpdateClick(), while
        /// program updates open UpdateAppUrl in the system browser.
        /// </summary>
        internal static string GetAppInfoBoxHtml()
        {
            string spLatest = "<span style=\"color: #FAFD03;\">LATEST</span>";
            string spUpdate = "<span onclick=\"{0}\" style=\"color: Yellow; font-weight: bold; cursor: pointer;\">{1}</span>";
            string updateOrLatest = (UnlockManager.AppInfo.IsLatestData ? spLatest : string.Format(spUpdate, "onUpdateClick();", "UPDATE"));
            string updateOrLatestProgram = (UnlockManager.AppInfo.IsLatestProgram ? spLatest : string.Format(spUpdate, $"openUrlInSystemBrowser('{UnlockManager.UpdateAppUrl}');", "UPDATE"));
            return $"\n                <table>\n                    <tr>\n                        <td style='vertical-align:top' nowrap>\n                            <b>Program ver.:</b>\n                        </td>\n                        <td style=\"\">\n                            {UnlockManager.AppInfo.ProgramVersion} {updateOrLatestProgram}\n                        </td>                \n                    </tr>\n                    <tr>\n                        <td style='vertical-align:top' nowrap>\r\n                              <b>Database ver.:</b>\n                        </td>\n                        <td>\n                            {UnlockManager.AppInfo.ProgramDataVersion} {updateOrLatest}\n                        </td>\n                    </tr>\n                </table>";
        }

        /// <summary>
        /// Puts one field on each line, separated by &lt;br/&gt;. The company line appears only
        /// when UserCompany is not blank; the other lines are always present, even when their
        /// values are empty.
        /// </summary>
        internal static string GetUserInfoBoxHtml()
        {
            string userInfo = "Registered to :  " + UnlockManager.AppInfo.UserFullName + "<br/>";
            userInfo = userInfo + "Email :  " + UnlockManager.AppInfo.UserEmail + "<br/>";
            userInfo = userInfo + "Phone :  " + UnlockManager.AppInfo.UserPhone + "<br/>";
            if (!string.IsNullOrWhiteSpace(UnlockManager.AppInfo.UserCompany))
            {
                userInfo = userInfo + "Company :  " + UnlockManager.AppInfo.UserCompany + "<br/>";
            }
            userInfo = userInfo + "Address :  " + UnlockManager.AppInfo.UserAdreess + "<br/>";
            return userInfo;
        }

        /// <summary>
        /// The html template has four slots: {0} a yellow label, {1} the middle span, {2} bold
        /// white text, and {3} trailing markup.
        /// </summary>
        internal static string GetRegisteredInfoHtml()
        {
            string htmlInfo = string.Empty;
            string demoOrEmail = string.Empty;
            string purchaseHref = $"onclick=\"openUrlInSystemBrowser('{UnlockManager.PurchaseUrl}');\"";
            demoOrEmail = "Demo mode - ";
            string html = "<div style='display: block; padding: 3px 10px 3px;'>\n                <span style=\"color: #fff200;\">{0}</span> {1} <span style=\"color: White;\n                       font-weight: bold;\">{2}</span> {3}</div>";
            // In the template, {0} takes attributes such as the onclick, {1} extra style, and {2}
            // the text. The registered branch leaves the first two empty, so its span is not
            // clickable.
            string upgradeOrUnlockInfo = "<span  {0} style=\"color: #00ffde; {1}\">{2}</span>";
            // Demo mode shows "Demo mode - ", a clickable link that opens PurchaseUrl, and " -
            // Instant Access! ". Registered users see their name, their email in parentheses, and
            // an [info] span that calls showUserInfoBox().
            if (UnlockManager.AppInfo.IsDemo)
            {
                upgradeOrUnlockInfo = string.Format(upgradeOrUnlockInfo, purchaseHref, "cursor: pointer;", "Click here to buy the full version now");
                htmlInfo = string.Format(html, demoOrEmail, upgradeOrUnlockInfo, " - Instant Access! ", string.Empty);
            }
            else
            {
                upgradeOrUnlockInfo = string.Format(upgradeOrUnlockInfo, "", "", " - " + UnlockManager.AppInfo.UserFullName + " - ");
                string infoBox = "<span onclick=\"showUserInfoBox();\" style=\"cursor: pointer; padding-right: 15px; padding-left: 15px; color: #00d8ff;\">[info]</span>";
                htmlInfo = string.Format(html, "Registered to:", upgradeOrUnlockInfo, "(" + UnlockManager.AppInfo.UserEmail + ")", infoBox, string.Empty);
            }
            return htmlInfo;
        }
    }
}
