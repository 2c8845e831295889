/*
 * Reads and writes device contacts through the ContactsContract content provider, and does the
 * provider work on a background thread with Task.Run.
 */
using TelmeVia.Model;
using TelmeVia.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Database;
using Android.Net;
using Android.Provider;
using Android.Graphics;
using Xamarin.Forms;
using Uri = Android.Net.Uri;


namespace TelmeVia.Droid.Services
{
    public class UserContactsService : IUserContactsService
    {
        /// <summary>
        /// Adds the number to an existing raw contact matched by display name, or creates a new raw
        /// contact with name and number. A failure is shown to the user as a toast, and the call
        /// that needed the number goes on.
        /// </summary>
        public async Task AddContact(string name, string phoneNumber)
        {
            ContentValues values;

            try
            {
                // One ContentValues is reused for every insert and cleared after each one, so no
                // column carries over into the next row.
                values = new ContentValues();

                await Task.Run(() =>
                {
                    // Matches raw contacts whose display name equals name exactly and that are
                    // linked to a contact; only the first match is used.
                    ICursor cursor = Android.App.Application.Context.ContentResolver.Query(ContactsContract.RawContacts.ContentUri, new string[] { "_id" }, "display_name=? and Contact_id is not null", new string[] { name }, null);
                    if (cursor != null && cursor.MoveToFirst())
                    {
                        int existingRawContactId = cursor.GetInt(0);
                        ICursor dataCursor = Android.App.Application.Context.ContentResolver.Query(ContactsContract.Data.ContentUri, null, "raw_contact_id=? and data1=? ", new string[] { existingRawContactId.ToString(), phoneNumber }, null);//原生SQL
                        // A phone row is added only when that raw contact has no data row whose
                        // data1 equals the number, so repeating a call with the same name and
                        // number inserts nothing.
                        if (!dataCursor.MoveToFirst())
                        {
                            values.Put("raw_contact_id", existingRawContactId);
                            values.Put("mimetype", "vnd.android.cursor.item/phone_v2");
                            values.Put("data1", phoneNumber);
                            // data2 holds the phone type, here Mobile.
                            values.Put("data2", (int)PhoneDataKind.Mobile);
                            Android.App.Application.Context.ContentResolver.Insert(ContactsContract.Data.ContentUri, values);
                            values.Clear();
                        }
                        dataCursor.Close();
                    }
                    else
                    {
                        // values is still empty here, so this inserts a bare raw contact, and its
                        // new id is parsed from the returned URI.
                        Uri rawContactUri = Android.App.Application.Context.ContentResolver.Insert(ContactsContract.RawContacts.ContentUri, values);
                        long rawContactId = ContentUris.ParseId(rawContactUri);
                        values.Clear();

                        values.Put("raw_contact_id", rawContactId);
                        values.Put("mimetype", "vnd.android.cursor.item/name");
                        // For the name mime type, data2 is the given-name column, so the whole
                        // name is stored as the given name.
                        values.Put("data2", name);
                        Android.App.Application.Context.ContentResolver.Insert(ContactsContract.Data.ContentUri, values);
                        values.Clear();

                        values.Put("raw_contact_id", rawContactId);
                        values.Put("mimetype", "vnd.android.cursor.item/phone_v2");
                        values.Put("data1", phoneNumber);
                        values.Put("data2", (int)PhoneDataKind.Mobile);
                        Android.App.Application.Context.ContentResolver.Insert(ContactsContract.Data.ContentUri, values);
                        values.Clear();
                    }
                    cursor?.Close();
                });
            }
            catch (System.Exception)
            {
                // An exception from the background work is rethrown by await and caught here, so
                // the caller's task completes without an error.
                DependencyService.Get<IToastService>().ShortToast("号码未能保存到通讯录");
            }
        }

        /// <summary>
        /// Returns one PhoneBook per distinct non-empty number across all phone rows, keeping the
        /// name of the first row seen for each number.
        /// </summary>
        public async Task<IEnumerable<PhoneBook>> GetAllContacts()
        {
            List<PhoneBook> contactList = new List<PhoneBook>();
            Uri uri = ContactsContract.CommonDataKinds.Phone.ContentUri;
            String[] projection = { ContactsContract.Contacts.InterfaceConsts.Id, ContactsContract.Contacts.InterfaceConsts.DisplayName, ContactsContract.CommonDataKinds.Phone.Number };

            await Task.Run(()=> {
                var phoneCursor = Android.App.Application.Context.ContentResolver.Query(uri, projection, null, null, null);
                // An empty result leaves MoveToFirst false, and an empty list is returned.
                if (phoneCursor.MoveToFirst())
                {
                    do
                    {
                        PhoneBook contact = new PhoneBook();
                        string number = phoneCursor.GetString(phoneCursor.GetColumnIndex(projection[2]));
                        contact.Phone = number;
                        contact.Name = phoneCursor.GetString(phoneCursor.GetColumnIndex(projection[1]));
                        // Numbers are compared as exact strings; for example, rows ("A","123"),
                        // ("B","123") and ("C","") yield only A. Each Any check scans the whole
                        // list, so the cost grows with the square of the row count.
                        if (!string.IsNullOrEmpty(number) && !contactList.Any(x => x.Phone == contact.Phone))
                        {
                            contactList.Add(contact);
                        }
                    } while (phoneCursor.MoveToNext());
                }
                phoneCursor.Close();
            });
           

            return contactList;


        }

    }


}
