/*
 * Keeps a single shared table of interface text rows, each row pairing an ID with six translations
 * passed in the order en, fr, es, it, pl, pt. The private constructor fills the table once.
 * Callers reach it through Instance and fetch a row by ID with GetRow. Some strings carry {name}
 * or {num} placeholders that are left in the text as written.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System;

public sealed class DiscordWidget : DB
{
    /// <summary>
    /// Same list as the _rowIDs field. Assigning a new list here breaks the index match with Rows
    /// that GetRow depends on.
    /// </summary>
    public List<string> rowIDs
    {
        get { return _rowIDs; }
        set { _rowIDs = value; }
    }
    /// <summary>
    /// Parallel to _rowIDs: the row at index i belongs to the ID at index i. AddRow is the only
    /// code shown that appends to both together.
    /// </summary>
    public List<Row> Rows = new List<Row>();
    public List<string> _rowIDs = new List<string>();
    DiscordWidget ()
    {
        AddRow(
            "serverName",
            "{name} server",
            "Serveur {name}",
            "Servidor {name}",
            "Server {name}",
            "Serwer {name}",
            "Servidor {name}"
            );
        AddRow(
            "join",
            "Join",
            "Rejoindre",
            "Unirse",
            "Unisciti",
            "Dołącz",
            "Juntar-se"
            );
        AddRow(
            "joinUs",
            "Join us on Discord!",
            "Rejoignez nous sur Discord!",
            "¡Únete a nuestro Discord!",
            "Unisciti a noi su Discord!",
            "Dołącz do nas na Discordzie!",
            "Junte-se a nós no Discord!"
            );
        AddRow(
            "voiceChannels",
            "VOICE CHANNELS",
            "SALONS AUDIOS",
            "CANALES DE VOZ",
            "CANALI VOCALI",
            "KANAŁY GŁOSOWE",
            "CANAIS DE VOZ"
            );
        AddRow(
            "membersOnline",
            "{num} MEMBERS ONLINE",
            "{num} MEMBRES EN LIGNE",
            "{num} MIEMBROS CONECTADOS",
            "{num} MEMBRI ONLINE",
            "{num} CZŁONKÓW ONLINE",
            "{num} MEMBROS ONLINE"
            );
        AddRow(
            "playing",
            "Playing {name}",
            "Joue à {name}",
            "Jugando a {name}",
            "Giocando a {name}",
            "Gra w {name}",
            "Jogando {name}"
            );
        AddRow(
            "listening",
            "Listening to {name}",
            "Écoute {name}",
            "Escuchando {name}",
            "Ascoltando {name}",
            "Słucha {name}",
            "Ouvindo {name}"
            );
    }

    /// <summary>
    /// The instance is created by the static initializer of the private nested class, so every
    /// caller gets the same object.
    /// </summary>
    public static DiscordWidget Instance
    {
        get { return NestedDB.instance; }
    }

    private class NestedDB
    {
        NestedDB() { }
        internal static readonly DiscordWidget instance = new DiscordWidget();
    }

    /// <summary>
    /// Finds the ID's position in rowIDs and returns the Row at that position in Rows. An unknown
    /// ID logs an error and returns null, so callers must handle null. With duplicate IDs, IndexOf
    /// picks the first one.
    /// </summary>
    public Row GetRow(string in_RowString)
    {
        Row _return = null;

        if (!rowIDs.Contains(in_RowString))
        {
            Debug.LogError(in_RowString + " is not a member of the IDs enumeration.");
            return _return;
        }
        _return = Rows[rowIDs.IndexOf(in_RowString)];


        return _return;
    }
    /// <summary>
    /// Appends to both lists in the same call so their indexes stay aligned.
    /// </summary>
    void AddRow(string ID, string en, string fr, string es, string it, string pl, string pt)
    {
        rowIDs.Add(ID);
        Rows.Add(new Row(ID, en, fr, es, it, pl, pt));
    }
}
