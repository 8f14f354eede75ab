/*
 * Names 26 database kinds with fixed values 0 through 25, running from Adressen to
 * ArtikeldatenbankSql. The explicit numbers keep each member's value unchanged if members are
 * reordered or inserted, which matters wherever these values are stored or compared as integers.
 */
namespace Alvedor.bnNETServiceBasics.Wrapper.Basics.Enums
{
    public enum DatebaseFamily
    {
        Adressen = 0,
        Projekt = 1,
        Regie = 2,
        Journal = 3,
        Grunddaten = 4,
        Bestelldaten = 5,
        Barverkauf = 6,
        BarverkaufProtokoll = 7,
        Wartung = 8,
        Geschichte = 9,
        Termindaten = 10,
        Archivdaten = 11,
        Preisspiegel = 12,
        Hauptlager = 13,
        HauptlagerProtokoll = 14,
        Referenzdaten = 15,
        Personal = 16,
        Bautagebuch = 17,
        Geraete = 18,
        Eingangsrechnungsbuch = 19,
        Aktivitaetenmanagement = 20,
        Montageauftragsjournal = 21,
        Artikelverzeichnis = 22,
        Benutzerdaten = 23,
        Katalogssteuerdatei = 24,
        ArtikeldatenbankSql = 25
    }
}
