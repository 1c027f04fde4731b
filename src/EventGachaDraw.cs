/*
 * Data holder that pairs an array of TUser records with an array of TEventItem records.
 */
using UnityEngine;

public class EventGachaDraw
{
    public TUser[] t_user;
    public TEventItem[] t_event_item;
}
