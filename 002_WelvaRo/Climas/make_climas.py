#!/usr/bin/env python3
"""Stand-in for the climate files of the CTE (one weather year per climate zone): writes the 7z
archive Climas/CLIMAS that Simulador.AddClima reads, with '<zone>_<peninsula|canarias>.epw' and
'.ddy' entries for every zone ZonaClimaticaProvider gives ('α' spelled 'alpha').

The years are synthetic, not measured: daily mean dry bulb follows a cosine between a January mean
set by the winter letter (alpha mildest ... E coldest) and a July mean set by the summer number
(1 mildest ... 4 hottest), plus a daily swing; radiation is clear-sky (the same formulas as the
EnergyPlus stand-in, stubs/EnergyPlus/Model.cs) scaled by a seasonal clearness. Columns the
stand-in does not read hold plausible constants. Needs p7zip (apt-get install -y p7zip-full).

Usage: python3 make_climas.py   (writes CLIMAS beside this script)
"""
import math, os, subprocess, tempfile

WINTER = {"alpha": 14.0, "A": 11.0, "B": 9.0, "C": 7.0, "D": 5.0, "E": 3.0}   # January mean, C
SUMMER = {"1": 19.0, "2": 22.0, "3": 25.0, "4": 28.0}                         # July mean, C
ZONES = ["alpha2", "alpha3", "alpha4", "A2", "A3", "A4", "B2", "B3", "B4",
         "C1", "C2", "C3", "C4", "D1", "D2", "D3", "E1"]
REGIONS = {"peninsula": (40.4, -3.7, 1.0, 600.0), "canarias": (28.3, -16.3, 0.0, 100.0)}
DOY = [0, 31, 59, 90, 120, 151, 181, 212, 243, 273, 304, 334]
MDAYS = [31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31]


def sun_up(lat, lon, tz, doy, hour):
    dec = math.radians(23.45) * math.sin(2 * math.pi * (284 + doy) / 365.0)
    w = math.radians(15 * (hour + (lon - 15 * tz) / 15 - 12))
    phi = math.radians(lat)
    return math.sin(phi) * math.sin(dec) + math.cos(phi) * math.cos(dec) * math.cos(w)


def clear_sky(up, k):
    if up <= 0:
        return 0.0, 0.0
    return k * 900 * math.exp(-0.25 / up), 150 * up ** 0.8 * (1.2 - k)


def year(zone, region):
    tjan, tjul = WINTER[zone[:-1]], SUMMER[zone[-1]]
    lat, lon, tz, elev = REGIONS[region]
    swing = 4.0 + 0.5 * int(zone[-1])
    name = f"{zone}_{region}"
    rows = [f"LOCATION,{name},-,ESP,Synthetic,000000,{lat:.2f},{lon:.2f},{tz:.1f},{elev:.1f}",
            "DESIGN CONDITIONS,0", "TYPICAL/EXTREME PERIODS,0", "GROUND TEMPERATURES,0",
            "HOLIDAYS/DAYLIGHT SAVINGS,No,0,0,0",
            f"COMMENTS 1,Synthetic year for climate zone {zone} ({region}); WelvaRo stand-in climate not measured data",
            "COMMENTS 2,Cosine seasonal and daily dry bulb; clear-sky radiation with seasonal clearness",
            "DATA PERIODS,1,1,Data,Tuesday, 1/ 1,12/31"]
    for m in range(12):
        for d in range(MDAYS[m]):
            doy = DOY[m] + d + 1
            season = -math.cos(2 * math.pi * (doy - 15) / 365.0)          # -1 mid January, +1 mid July
            tday = (tjan + tjul) / 2 + (tjul - tjan) / 2 * season
            k = 0.6 + 0.03 * int(zone[-1]) + 0.1 * season
            for h in range(24):
                t = tday + swing * math.cos(2 * math.pi * (h + 0.5 - 15) / 24)
                up = sun_up(lat, lon, tz, doy, h + 0.5)
                dni, dhi = clear_sky(up, k)
                ghi = dni * max(0.0, up) + dhi
                rows.append(f"2002,{m + 1},{d + 1},{h + 1},60,?9?9?9?9E0?9?9?9?9?9?9?9?9?9?9?9?9?9?9?9*9*9?9?9?9,"
                            f"{t:.1f},{min(t, tday) - 5:.1f},60,{101325 - 12 * elev:.0f},{max(0, 1367 * up):.0f},1367,300,"
                            f"{ghi:.0f},{dni:.0f},{dhi:.0f},{ghi * 110:.0f},{dni * 100:.0f},{dhi * 120:.0f},0,180,3.0,5,3,"
                            "777.7,77777,9,999999999,15,0.1,0,88,0.2,0,1")
    ddy = (f"! {name}: synthetic design days of the WelvaRo stand-in climate\n"
           f"Site:Location,\n  {name},                  !- Name\n  {lat:.2f},  !- Latitude {{deg}}\n"
           f"  {lon:.2f},  !- Longitude {{deg}}\n  {tz:.1f},  !- Time Zone {{hr}}\n  {elev:.1f};  !- Elevation {{m}}\n\n")
    for label, month, kind, tmax, rng in (("Htg 99.6% Condns DB", 1, "WinterDesignDay", tjan - swing - 3, 0.0),
                                          ("Clg .4% Condns DB=>MWB", 7, "SummerDesignDay", tjul + swing + 3, 2 * swing)):
        ddy += (f"SizingPeriod:DesignDay,\n  {name} {label},  !- Name\n  {month},  !- Month\n  21,  !- Day of Month\n"
                f"  {kind},  !- Day Type\n  {tmax:.1f},  !- Maximum Dry-Bulb Temperature {{C}}\n"
                f"  {rng:.1f},  !- Daily Dry-Bulb Temperature Range {{deltaC}}\n  DefaultMultipliers,  !- Dry-Bulb Temperature Range Modifier Type\n"
                f"  ,  !- Dry-Bulb Temperature Range Modifier Day Schedule Name\n  Wetbulb,  !- Humidity Condition Type\n"
                f"  {tmax - 6 if month == 7 else tmax:.1f},  !- Wetbulb or DewPoint at Maximum Dry-Bulb {{C}}\n"
                "  ,  !- Humidity Condition Day Schedule Name\n  ,  !- Humidity Ratio at Maximum Dry-Bulb {kgWater/kgDryAir}\n"
                "  ,  !- Enthalpy at Maximum Dry-Bulb {J/kg}\n  ,  !- Daily Wet-Bulb Temperature Range {deltaC}\n"
                f"  {101325 - 12 * elev:.0f},  !- Barometric Pressure {{Pa}}\n  3.0,  !- Wind Speed {{m/s}}\n  180,  !- Wind Direction {{deg}}\n"
                "  No,  !- Rain Indicator\n  No,  !- Snow Indicator\n  No,  !- Daylight Saving Time Indicator\n"
                f"  ASHRAEClearSky,  !- Solar Model Indicator\n  ,  !- Beam Solar Day Schedule Name\n  ,  !- Diffuse Solar Day Schedule Name\n"
                f"  ,  !- ASHRAE Clear Sky Optical Depth for Beam Irradiance (taub)\n  ,  !- ASHRAE Clear Sky Optical Depth for Diffuse Irradiance (taud)\n"
                f"  {0.0 if month == 1 else 1.0};  !- Sky Clearness\n\n")
    return "\r\n".join(rows) + "\r\n", ddy


def main():
    here = os.path.dirname(os.path.abspath(__file__))
    target = os.path.join(here, "CLIMAS")
    with tempfile.TemporaryDirectory() as tmp:
        names = []
        for zone in ZONES:
            for region in REGIONS:
                epw, ddy = year(zone, region)
                for ext, text in (("epw", epw), ("ddy", ddy)):
                    names.append(f"{zone}_{region}.{ext}")
                    with open(os.path.join(tmp, names[-1]), "w", newline="") as f:
                        f.write(text)
        archive = os.path.join(tmp, "CLIMAS.7z")
        subprocess.run(["7z", "a", "-t7z", "-mx=9", "-bd", "-bso0", archive] + names, cwd=tmp, check=True)
        os.replace(archive, target)
    print(f"{target}: {len(ZONES) * len(REGIONS)} climates")


if __name__ == "__main__":
    main()
