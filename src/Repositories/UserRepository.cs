/*
 * Stores and reads users, chat messages and favorites in a MySQL database by building SQL text,
 * with caller text passed through Esc (or through SafeOrderBy for sort lists) and placed inside
 * single-quoted literals. Read methods hand a finished statement to the IMySqldbConnect helper
 * (Dt, Select, Count or NonQueryAsync) and map the returned rows into User, ChatMessage or
 * Favorite objects. Most write methods instead open the helper's Connection, run one or two
 * commands in a transaction and close the connection in a finally block. Passwords are hashed with
 * BCrypt when written and checked with BCrypt.Verify at login and password change. Most methods
 * log their statement, and exceptions raised inside their try blocks are logged and rethrown, with
 * BizException carrying rule failures to the caller. GetConverationAsync depends on
 * GetIdByFullNameAsync, and GetAllAsync and CountAsync apply the same filters so they can be
 * paired for paging.
 */
using Backend.Helpers.Filters;
using Backend.Helpers.Exceptions;
using Backend.Helpers;
using Backend.Models.UserDTO;
using Backend.Models;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Collections.Generic;
using System;

namespace Backend.Repositories
{
    /// <summary>
    /// Members written as IUserRepository.Name are explicit interface implementations and can only
    /// be called through an IUserRepository reference. The chat, favorite, import and name-lookup
    /// methods marked public can also be called on the class itself.
    /// </summary>
    public class UserRepository : IUserRepository
    {
        private readonly Microsoft.Extensions.Logging.ILogger<UserRepository> _logger;
        /// <summary>
        /// Database helper used in two ways: read methods pass whole statements to its Dt, Select,
        /// Count or NonQueryAsync calls, while transactional methods call OpenConnection, build
        /// commands on its Connection and call CloseConnection in finally.
        /// </summary>
        private readonly IMySqldbConnect _dbContext;
        /// <summary>
        /// Used only by AuthenticateAsync, to read the caller's remote IP address from the current
        /// HTTP request.
        /// </summary>
        private readonly Microsoft.AspNetCore.Http.IHttpContextAccessor _httpContextAccessor;

        /// <summary>
        /// Stores the three dependencies as given with no null checks, so a null dependency only
        /// surfaces when a method first uses it.
        /// </summary>
        public UserRepository(
            Microsoft.Extensions.Logging.ILogger<UserRepository> logger, IMySqldbConnect dbContext,
            Microsoft.AspNetCore.Http.IHttpContextAccessor httpContextAccessor)
        {
            _logger = logger;
            _dbContext = dbContext;
            _httpContextAccessor = httpContextAccessor;
        }

        /// <summary>
        /// Escapes quote and backslash characters with MySqlHelper.EscapeString, so a value such as
        /// O'Neil stays inside the surrounding quoted literal. A null input returns null, and
        /// because C# string concatenation treats null as empty, a null field is written into the
        /// SQL as '' rather than NULL.
        /// </summary>
        private static string Esc(string value) => value == null ? null : MySqlHelper.EscapeString(value);

        /// <summary>
        /// Checks a caller-supplied ORDER BY list before it is pasted into SQL, since column names
        /// cannot be escaped like literal values. Returns the cleaned text or throws
        /// ArgumentException; both GetAllAsync and CountAsync call it, so a bad sort fails either
        /// query.
        /// </summary>
        private static string SafeOrderBy(string orderBy)
        {
            // Null is returned unchanged, and the callers then append nothing after the ORDER BY
            // keyword.
            if (orderBy == null) return null;
            // Removes every character other than letters, digits, underscore, whitespace, comma
            // and period; for example "EMAIL DESC;--" becomes "EMAIL DESC".
            string cleaned = Regex.Replace(orderBy, @"[^\w\s,.]", string.Empty);
            foreach (string item in cleaned.Split(','))
            {
                // Each comma-separated item must be one identifier, optionally qualified as
                // table.column, followed by an optional ASC or DESC in any case. "R1.LAST_NAME
                // desc, EMAIL" passes, while the empty item produced by a trailing comma in
                // "EMAIL," or extra words as in "EMAIL DESC LIMIT" both throw.
                if (!Regex.IsMatch(item, @"^\s*\w+(\.\w+)?(\s+(ASC|DESC))?\s*$", RegexOptions.IgnoreCase))
                    throw new ArgumentException("Invalid sort expression.", nameof(orderBy));
            }
            return cleaned;
        }

        /// <summary>
        /// Returns one page of users matching the optional exact-match filters. Each User carries
        /// names, team, group, email and active flag, but no phone number or token fields.
        /// </summary>
        async Task<List<User>> IUserRepository.GetAllAsync(PaginationFilter validFilter, UserSearchCriteria searchCriteria)
        {
            _logger.LogInformation("GetAllAsync : Started");
            List<User> userList = new();

            try
            {
                int limit = validFilter.PageSize;
                // PageNumber is treated as one-based: page 3 with PageSize 10 gives offset (3 - 1)
                // * 10 = 20, so rows 21 to 30 of the sorted result are returned.
                int offset = (validFilter.PageNumber - 1) * validFilter.PageSize;

                // Sorting happens inside the derived table R1, and the outer query applies LIMIT
                // and OFFSET to that sorted set. WHERE 1 = 1 lets every optional filter below
                // start with AND.
                string statement = "SELECT R1.* FROM (" +
                                   "SELECT USER_ID AS ID,  TEAM, " +
                                   " LAST_NAME, " +
                                   " FIRST_NAME, " +
                                   " USER_GROUP, " +
                                   " EMAIL, " +
                                   " ACTIVE " +
                                   " FROM APIRUN_USER WHERE 1 = 1";
                // Null or empty criteria are skipped, so with no filters the page is taken from
                // the whole table.
                if (!string.IsNullOrEmpty(searchCriteria.LastName))
                    statement += " AND LAST_NAME = '" + Esc(searchCriteria.LastName) + "'";
                if (!string.IsNullOrEmpty(searchCriteria.FirstName))
                    statement += " AND FIRST_NAME = '" + Esc(searchCriteria.FirstName) + "'";
                if (!string.IsNullOrEmpty(searchCriteria.Email))
                    statement += " AND EMAIL = '" + Esc(searchCriteria.Email) + "'";

                // The sort text comes only from SafeOrderBy. An invalid expression therefore
                // throws ArgumentException before any query is sent, and the catch below logs and
                // rethrows it.
                statement += " ORDER BY " + SafeOrderBy(searchCriteria.OrderBy) + ") R1 LIMIT " + limit.ToString() + " OFFSET " + offset.ToString();
                _logger.LogInformation("GetAllAsync statement :" + statement);

                // The table returned by Dt is disposed when the using block ends, after all rows
                // have been copied into User objects.
                using (var dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (System.Data.DataRow row in dt.Rows)
                        {
                            // FullName joins last and first name with no separator, so "Doe" and
                            // "Jane" give "DoeJane". The other mappers use the same rule, and so
                            // does the CONCAT in AuthenticateAsync.
                            User user = new()
                            {
                                Id = row["ID"].ToString(),
                                Team = row["TEAM"].ToString(),
                                LastName = row["LAST_NAME"].ToString(),
                                FirstName = row["FIRST_NAME"].ToString(),
                                FullName = row["LAST_NAME"].ToString() + row["FIRST_NAME"].ToString(),
                                Email = row["EMAIL"].ToString(),
                                UserGroup = row["USER_GROUP"].ToString(),
                                Active = row["ACTIVE"].ToString()
                            };
                            userList.Add(user);
                        }
                    }
                }
                _logger.LogInformation("GetAllAsync : Ended");
            }
            catch (Exception ex)
            {
                // Because + binds tighter than ??, the stack trace is appended only when there is
                // no inner exception; when there is one, just its message is logged. The bare
                // throw then rethrows the original exception with its stack intact. The other
                // methods log errors with the same pattern.
                _logger.LogError("GetAllAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return userList;
        }

        /// <summary>
        /// Reports whether an email is registered by counting the rows that match it.
        /// </summary>
        async Task<bool> IUserRepository.CheckEmailAsync(string eMail)
        {
            _logger.LogInformation("CheckEmailAsync : Started");
            int rc = 0;

            try
            {
                // The email is compared by equality under the column's collation, not by pattern.
                string statement = "SELECT COUNT(*) FROM APIRUN_USER WHERE EMAIL = '" + Esc(eMail) + "'";
                _logger.LogInformation("CheckEmailAsync statement : {statement}", statement);

                rc = await _dbContext.Count(statement);
            }
            catch (Exception ex)
            {
                _logger.LogError("CheckEmailAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            // True only for exactly one match. Zero rows gives false, and so do two or more rows
            // sharing the same email.
            return rc == 1;
        }

        /// <summary>
        /// Marks a user as logged out by clearing the IP address and login time that
        /// AuthenticateAsync records.
        /// </summary>
        async Task<bool> IUserRepository.LogOff(AuthenticateRequest model)
        {
            try
            {
                _logger.LogInformation("LogOff : Started");

                // Matches on email, so every row with that email is cleared. An unknown email
                // updates nothing.
                string statement = $"UPDATE APIRUN_USER SET IP_ADDR = NULL, LOGGED_IN = NULL  WHERE EMAIL = '{Esc(model.Email)}'";
                _logger.LogInformation("Login statement2 :" + statement);

                await _dbContext.NonQueryAsync(statement);

                _logger.LogInformation("LogOff : Ended");

                _logger.LogInformation("------------------  " + model.Email + " Logged Out-------------------------");
            }
            catch (Exception ex)
            {
                _logger.LogError("LogOff Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            // Returns true whenever the update runs without an exception, whether or not any row
            // changed.
            return true;
        }

        /// <summary>
        /// Loads one user by USER_ID, including the phone number but not the refresh token fields.
        /// </summary>
        async Task<User> IUserRepository.GetByIdAsync(string id)
        {
            _logger.LogInformation("GetByIdAsync : Started");
            // The object is created before the query, so an unknown id yields an empty User rather
            // than null; callers must test a field such as Id to detect a miss.
            User user = new();

            try
            {
                string statement = "SELECT USER_ID AS ID, " +
                                   " TEAM, " +
                                   " LAST_NAME, " +
                                   " FIRST_NAME, " +
                                   " EMAIL, " +
                                   " PHONE_NUMBER, " +
                                   " USER_GROUP, " +
                                   " ACTIVE " +
                                   "FROM APIRUN_USER A WHERE USER_ID = '" + Esc(id) + "'";
                _logger.LogInformation("GetByIdAsync statement :" + statement);

                using (var dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (System.Data.DataRow row in dt.Rows)
                        {
                            // When several rows come back, each one overwrites the previous
                            // values, so the last row wins.
                            user.Id = row["ID"].ToString();
                            user.Team = row["TEAM"].ToString();
                            user.LastName = row["LAST_NAME"].ToString();
                            user.FirstName = row["FIRST_NAME"].ToString();
                            user.FullName = row["LAST_NAME"].ToString() + row["FIRST_NAME"].ToString();
                            user.Email = row["EMAIL"].ToString();
                            user.PhoneNumber = row["PHONE_NUMBER"].ToString();
                            user.UserGroup = row["USER_GROUP"].ToString();
                            user.Active = row["ACTIVE"].ToString();
                        }
                    }
                }
                _logger.LogInformation("GetByIdAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetByIdAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return user;
        }

        /// <summary>
        /// Loads one user by email, including the phone number, the stored refresh token and its
        /// expiry. As with GetByIdAsync, no match returns an empty User, not null.
        /// </summary>
        async Task<User> IUserRepository.GetByEmailAsync(string email)
        {
            _logger.LogInformation("GetByEmailAsync : Started");
            User user = new();

            try
            {
                string statement = "SELECT USER_ID AS ID, " +
                                   " TEAM, " +
                                   " LAST_NAME, " +
                                   " FIRST_NAME, " +
                                   " EMAIL, " +
                                   " PHONE_NUMBER, " +
                                   " USER_GROUP, " +
                                   " REFRESHTOKEN, " +
                                   " REFRESHTOKENEXPIRYTIME, " +
                                   " ACTIVE " +
                                   " FROM APIRUN_USER A WHERE EMAIL = '" + Esc(email) + "'";
                _logger.LogInformation("GetByEmailAsync statement :" + statement);

                using (var dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (System.Data.DataRow row in dt.Rows)
                        {
                            user.Id = row["ID"].ToString();
                            user.Team = row["TEAM"].ToString();
                            user.LastName = row["LAST_NAME"].ToString();
                            user.FirstName = row["FIRST_NAME"].ToString();
                            user.FullName = row["LAST_NAME"].ToString() + row["FIRST_NAME"].ToString();
                            user.Email = row["EMAIL"].ToString();
                            user.PhoneNumber = row["PHONE_NUMBER"].ToString();
                            user.UserGroup = row["USER_GROUP"].ToString(); 
                            // Token and expiry are kept as text exactly as the column renders
                            // them. A NULL column becomes an empty string, because DBNull.ToString
                            // returns an empty string.
                            user.RefreshToken = row["REFRESHTOKEN"].ToString();
                            user.RefreshTokenExpiryTime = row["REFRESHTOKENEXPIRYTIME"].ToString();
                            user.Active = row["ACTIVE"].ToString();
                        }
                    }
                }
                _logger.LogInformation("GetByEmailAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetByEmailAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return user;
        }

        /// <summary>
        /// Logs a user in. It finds the row by email, verifies the password against the stored
        /// BCrypt hash, rejects inactive accounts, then records the caller's IP address and login
        /// time. Returns null for an unknown email or a wrong password, and on success the filled
        /// User, including the password hash.
        /// </summary>
        async Task<User> IUserRepository.AuthenticateAsync(AuthenticateRequest model)
        {
            User user = new();

            try
            {
                // The Select helper returns each row as a positional list that follows this column
                // order, and indexes 0 to 7 below rely on it, so reordering these columns means
                // changing that mapping too.
                string statement = "SELECT USER_ID, " +
                                    "CONCAT(LAST_NAME,FIRST_NAME) AS FULLNAME, " +
                                    "EMAIL, " +
                                    "PASSWORD, " +
                                    "USER_GROUP, " +
                                    "REFRESHTOKEN, " +
                                    "REFRESHTOKENEXPIRYTIME, " +
                                    "ACTIVE " +
                                    "FROM APIRUN_USER WHERE EMAIL = '" + Esc(model.Email) + "'";
                _logger.LogInformation("AuthenticateAsync statement1 :" + statement);

                var lst = await _dbContext.Select(statement);
                // An unknown email returns null straight from inside try, so the catch block is
                // never entered and no error is logged.
                if (lst.Count == 0)
                {
                   return null;
                }
                else
                {
                    foreach (var str in lst)
                    {
                        user.Id = str[0];
                        user.FullName = str[1];
                        user.Email = str[2];
                        user.Password = str[3];
                        user.UserGroup = str[4];
                        user.RefreshToken = str[5];
                        user.RefreshTokenExpiryTime = str[6];
                        user.Active = str[7];
                       
                        // The password check runs before the active check. An inactive account
                        // with a wrong password therefore gets null, and the disabled-user
                        // BizException is only raised once the password is correct.
                        if (!BCrypt.Net.BCrypt.Verify(model.Password, user.Password))
                        {
                            return null;
                        }
                        // Only the exact value "N" blocks login; any other ACTIVE value, including
                        // an empty one, passes. The BizException goes through the catch below,
                        // which logs it and rethrows it unchanged.
                        if (user.Active == "N")
                        {
                            throw new Helpers.Exceptions.BizException("현재 비활성화된 사용자입니다.");
                        }
                     }
                }

                // Reached only after every returned row passed both checks. The address comes from
                // the HTTP connection and the time is server local time formatted as yyyy-MM-dd
                // HH:mm:ss. The row is matched by the USER_ID of the last row read.
                statement = "UPDATE APIRUN_USER SET IP_ADDR = '" + _httpContextAccessor.HttpContext.Connection.RemoteIpAddress.ToString() + "', LOGGED_IN = '" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "' WHERE USER_ID = '" + Esc(user.Id) + "'";
                _logger.LogInformation("AuthenticateAsync statement2 : " + statement);

                await _dbContext.NonQueryAsync(statement);

                _logger.LogInformation("AuthenticateAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("AuthenticateAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            // The returned User has Id, FullName, Email, the password hash, group, token fields
            // and Active set. LastName, FirstName, Team and phone stay unset.
            return user;
        }

        /// <summary>
        /// Registers a user unless the email is already taken, and returns an id read back after
        /// the insert.
        /// </summary>
        async Task<int> IUserRepository.AddAsync(User user)
        {
            _logger.LogInformation("AddAsync : Started");

            // Replaces the plain password on the caller's User object with a BCrypt hash, using
            // cost factor 10 and the 2b revision, before the connection is opened. The caller's
            // object still holds the hash after the call.
            user.Password = BCrypt.Net.BCrypt.HashPassword(user.Password, BCrypt.Net.BCrypt.GenerateSalt(10, 'b'));
            int maxId = 0;

            // The insert and the id lookup run on the same connection and transaction, so the MAX
            // query sees the uncommitted new row.
            await _dbContext.OpenConnection();
            using (var command = _dbContext.Connection.CreateCommand())
            using (var myTrans = _dbContext.Connection.BeginTransaction())
            {
                command.Connection = _dbContext.Connection;
                command.Transaction = myTrans;

                try
                {
                    // INSERT ... SELECT FROM DUAL WHERE NOT EXISTS adds the row only when no user
                    // already has this email, so a duplicate email inserts zero rows instead of
                    // raising an error. New users always start with ACTIVE 'Y' and a local-time
                    // CREATED_DATE.
                    string statement = "INSERT INTO APIRUN_USER(" +
                              " LAST_NAME, " +
                              " FIRST_NAME, " +
                              " EMAIL, " +
                              " TEAM, " +
                              " PASSWORD, " +
                              " ACTIVE, " +
                              " USER_GROUP, " +
                              " CREATED_DATE) " +
                              "SELECT '" + Esc(user.LastName) + "','" + Esc(user.FirstName) + "','" + Esc(user.Email) +
                              "','" + Esc(user.Team) + "','" + Esc(user.Password) + "', 'Y', '" + Esc(user.UserGroup) + "'" +
                              ",'" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "' " +
                              "FROM DUAL WHERE NOT EXISTS(" +
                                "SELECT USER_ID " +
                                " FROM APIRUN_USER WHERE EMAIL = '" + Esc(user.Email) + "')";
                    // The hash is replaced by **** in the text before the statement is logged.
                    _logger.LogInformation("AddAsync statement :" + statement.Replace(user.Password, "****"));

                    command.CommandText = statement;

                    await command.ExecuteNonQueryAsync();

                    // Yields the highest USER_ID visible inside this transaction, whether or not
                    // the insert above added a row. With a duplicate email, that value is the
                    // largest existing id.
                    command.CommandText = "SELECT MAX(USER_ID) As id FROM APIRUN_USER";
                    _logger.LogInformation("AddAsync statement : " + command.CommandText);
                    // ExecuteReader runs synchronously. The reader is closed before Commit because
                    // a MySQL connection cannot run another command while a reader is open on it.
                    using (var mdr1 = command.ExecuteReader())
                    {
                        while (mdr1.Read())
                        {
                            maxId = Convert.ToInt32(mdr1["id"].ToString());
                        }
                        mdr1.Close();
                    }

                    myTrans.Commit();

                    _logger.LogInformation("AddAsync : Ended");
                }
                catch (Exception ex)
                {
                    _logger.LogError("AddAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                    // Any failure, including an id that cannot be parsed, rolls back the insert
                    // before the exception is rethrown.
                    myTrans.Rollback();
                    throw;
                }
                finally
                {
                    // The connection is closed in finally, so it is released on both success and
                    // failure; the using blocks then dispose the transaction and the command.
                    await _dbContext.CloseConnection();
                }
            }
            return maxId;
        }

        /// <summary>
        /// Overwrites a user's profile columns by USER_ID and always sets UPDATED_DATE to local
        /// time.
        /// </summary>
        async Task<bool> IUserRepository.SaveAsync(string id, User user)
        {
            _logger.LogInformation("SaveAsync : Started");

            await _dbContext.OpenConnection();
            using (var command = _dbContext.Connection.CreateCommand())
            {
                var myTrans = _dbContext.Connection.BeginTransaction();

                command.Connection = _dbContext.Connection;
                command.Transaction = myTrans;

                try
                {
                    // Every listed column is written on each call. A field left null on the
                    // incoming User is stored as '' (Esc returns null and concatenation turns it
                    // into empty text) rather than being left unchanged, so callers must pass the
                    // full profile.
                    string statement = "UPDATE APIRUN_USER SET LAST_NAME = '" + Esc(user.LastName) + "'" +
                                      " ,FIRST_NAME = '" + Esc(user.FirstName) + "'" +
                                      " ,EMAIL = '" + Esc(user.Email) + "'" +
                                      " ,TEAM = '" + Esc(user.Team) + "'" +
                                      " ,USER_GROUP = '" + Esc(user.UserGroup) + "'" +
                                      " ,PHONE_NUMBER = '" + Esc(user.PhoneNumber) + "'" +
                                      " ,ACTIVE = '" + Esc(user.Active) + "'";

                            // The token columns are written only when a refresh token is supplied,
                            // so a profile save without a token keeps the stored token and expiry.
                            if (!string.IsNullOrEmpty(user.RefreshToken))
                    {
                        statement += " ,REFRESHTOKEN = '" + Esc(user.RefreshToken) + "'" +
                                     " ,REFRESHTOKENEXPIRYTIME = '" + Esc(user.RefreshTokenExpiryTime) + "'";
                    }

                    // The WHERE clause is appended last. An id that matches no row updates
                    // nothing, and the method still returns true.
                    statement += " ,UPDATED_DATE = '" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "' " +
                                 "WHERE USER_ID = '" + Esc(id) + "'";
                    command.CommandText = statement;

                    await command.ExecuteNonQueryAsync();
                    // Logged after the update runs, with the escaped token text masked as ****.
                    _logger.LogInformation("SaveAsync statement : " + (string.IsNullOrEmpty(user.RefreshToken) ? statement : statement.Replace(Esc(user.RefreshToken), "****")));

                    myTrans.Commit();

                    _logger.LogInformation("SaveAsync : Ended");
                }
                catch (Exception ex)
                {
                    _logger.LogError("SaveAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                    throw;
                }
                finally
                {
                    await _dbContext.CloseConnection();
                }
            }
            return true;
        }

        /// <summary>
        /// Deletes one user row by USER_ID in its own transaction. Only APIRUN_USER is touched
        /// here; chat messages and favorites are left alone.
        /// </summary>
        async Task<bool> IUserRepository.DeleteAsync(string id)
        {
            _logger.LogInformation("DeleteAsync : Started");

            await _dbContext.OpenConnection();
            using (var command = _dbContext.Connection.CreateCommand())
            using (var myTrans = _dbContext.Connection.BeginTransaction())
            {
                command.Connection = _dbContext.Connection;
                command.Transaction = myTrans;

                try
                {
                    command.CommandText = "DELETE FROM APIRUN_USER " +
                                          " WHERE USER_ID = '" + Esc(id) + "'";
                    _logger.LogInformation("DeleteAsync statement1 : " + command.CommandText);
                    await command.ExecuteNonQueryAsync();

                    myTrans.Commit();

                    _logger.LogInformation("DeleteAsync : Ended");
                }
                catch (Exception ex)
                {
                    _logger.LogError("DeleteAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                    myTrans.Rollback();
                    throw;
                }
                finally
                {
                    await _dbContext.CloseConnection();
                }
            }
            // Returns true even when no row matched the id.
            return true;
        }

        /// <summary>
        /// Finds the email for an exact last-name and first-name match. No match gives an empty
        /// string, and with several matches the email of the last row returned is used.
        /// </summary>
        async Task<string> IUserRepository.GetEmailAsync(string lastName, string firstName)
        {
            _logger.LogInformation("GetEmailAsync : Started");

            string eMail = string.Empty;

            try
            {
                string statement = "SELECT EMAIL FROM APIRUN_USER WHERE LAST_NAME = '" + Esc(lastName) + "' AND FIRST_NAME = '" + Esc(firstName) + "'";
                _logger.LogInformation("GetEmailAsync statement : {statement}", statement);

                // The using declaration disposes the table when the try block ends.
                using var dt = await _dbContext.Dt(statement);
                if (dt.Rows.Count > 0)
                {
                    foreach (System.Data.DataRow row in dt.Rows)
                    {
                        eMail = row["EMAIL"].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetEmailAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                _logger.LogInformation("GetEmailAsync: Failed");
                throw;
            }

            _logger.LogInformation("GetEmailAsync : Ended");

            return eMail;
        }

        /// <summary>
        /// Confirms a user's current password before it is changed. It returns true or throws, and
        /// never returns false.
        /// </summary>
        async Task<bool> IUserRepository.CheckPasswordAsync(string eMail, string oldPassword)
        {
            _logger.LogInformation("CheckPasswordAsync : Started");

            string myEnCPassWord = string.Empty;
            bool result;

            try
            {
                string statement = "SELECT PASSWORD FROM APIRUN_USER WHERE EMAIL = '" + Esc(eMail) + "'";
                _logger.LogInformation("CheckPasswordAsync statement : {statement}", statement);

                var lst = await _dbContext.Select(statement);
                // If the email is not found, the hash stays empty and is still passed to Verify.
                // With several rows, the last hash read is the one used.
                foreach(var str in lst)
                {
                    myEnCPassWord = str[0].ToString();
                }

                result = BCrypt.Net.BCrypt.Verify(oldPassword, myEnCPassWord);
                if (!result)
                {
                    // A mismatch throws BizException with a user-facing message. The catch logs
                    // and rethrows it, so a wrong password reaches callers as an exception.
                    throw new BizException("기존 패스워드가 틀립니다.패스워드를 다시 입력하시기 바랍니다");
                }

                _logger.LogInformation("CheckPasswordAsync : Ended");
            }

            catch (Exception ex)
            {
                _logger.LogError("CheckPasswordAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return result;

        }

        /// <summary>
        /// Hashes the new password with the same BCrypt settings as AddAsync and stores it for the
        /// given email.
        /// </summary>
        async Task<bool> IUserRepository.UpdatePasswordByEmailAsync(string eMail, string newPassword)
        {
            _logger.LogInformation("UpdatePasswordByEmailAsync : Started");

            try
            {
                string encPassword = BCrypt.Net.BCrypt.HashPassword(newPassword, BCrypt.Net.BCrypt.GenerateSalt(10, 'b'));
                string statement = "UPDATE APIRUN_USER SET PASSWORD = '" + Esc(encPassword) + "' WHERE EMAIL = '" + Esc(eMail) + "'";
                // Only the masked statement is logged, never the new hash.
                _logger.LogInformation("UpdatePasswordByEmailAsync statment: " + statement.Replace(encPassword, "****"));

                int rc = await _dbContext.NonQueryAsync(statement);
                // Returns false unless exactly one row is reported as affected. An unknown email
                // gives false, and so does an email shared by two rows.
                if (rc != 1)
                {
                    _logger.LogInformation("UpdatePasswordByEmailAsync : Ended");
                    return false;
                } 
      
                _logger.LogInformation("UpdatePasswordByEmailAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("UpdatePasswordByEmailAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return true;
        }

        /// <summary>
        /// Counts the users matching the same optional filters as GetAllAsync, so callers can work
        /// out the total number of pages.
        /// </summary>
        async Task<int> IUserRepository.CountAsync(UserSearchCriteria searchCriteria)
        {
            _logger.LogInformation("CountAsync : Started");

            int count = 0;

            try
            {
                // COUNT already returns 0 when nothing matches; IFNULL only guards against a NULL
                // result.
                string statement = "SELECT IFNULL(COUNT(USER_ID),0) As count FROM APIRUN_USER WHERE 1 = 1";
                if (!string.IsNullOrEmpty(searchCriteria.LastName))
                    statement += " AND LAST_NAME = '" + Esc(searchCriteria.LastName) + "'";
                if (!string.IsNullOrEmpty(searchCriteria.FirstName))
                    statement += " AND FIRST_NAME = '" + Esc(searchCriteria.FirstName) + "'";
                if (!string.IsNullOrEmpty(searchCriteria.Email))
                    statement += " AND EMAIL = '" + Esc(searchCriteria.Email) + "'";
                // ORDER BY has no effect on a single count row, but it still passes through
                // SafeOrderBy, so a sort that GetAllAsync would reject fails here as well.
                statement += " ORDER BY " + SafeOrderBy(searchCriteria.OrderBy);

                _logger.LogInformation("CountAsync statement : {statement}", statement);

                using (var dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        // The count is read from the first row's alias column and parsed back from
                        // its string form.
                        count = int.Parse(dt.Rows[0]["count"].ToString());
                    }
                }
                _logger.LogInformation("CountAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("CountAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return count;
        }

        /// <summary>
        /// Bulk-imports users from a DataTable whose columns carry the Korean headers read below.
        /// Rows go in batches of up to 1000, each batch as one multi-row INSERT IGNORE statement.
        /// </summary>
        public async Task<bool> ImportDBToUserList(System.Data.DataTable dt)
        {
            // An empty table is rejected with BizException before any logging or database work.
            if (dt.Rows.Count == 0)
            {
                throw new BizException("등록할 사용자 정보가 없습니다.");
            }
            _logger.LogInformation("ImportDBToTestInfo : Started");

            StringBuilder sbStatement = new();

            // The quotient uses integer division before the conversion. 2500 rows give 2500 / 1000
            // = 2, so batches i = 0, 1 and 2 cover rows 0-999, 1000-1999 and 2000-2499. Exactly
            // 2000 rows also give 2, and batch 2 then covers no rows.
            try
            {
                // DB Insert를 위한 반복 횟수 계산
                double quotient = Math.Truncate(Convert.ToDouble(dt.Rows.Count / 1000));
                // A single hash of a fixed literal is computed once and shared by every imported
                // user, so all imported accounts start with the same password and identical hash
                // text.
                string password = BCrypt.Net.BCrypt.HashPassword("1234", BCrypt.Net.BCrypt.GenerateSalt(10, 'b'));
                // DB Insert를 위한 반복횟수 만큼 반복
                for (int i = 0; i <= quotient; i++)
                {
                    // The builder is cleared for each batch so every statement carries only its
                    // own rows. seq only records the index of the last row appended.
                    int seq = 1;
                    sbStatement.Clear();

                    // INSERT IGNORE turns rows that would break a unique key, such as a duplicate
                    // email if the table defines one, into warnings. Those rows are skipped
                    // instead of failing the whole batch.
                    sbStatement.Append("INSERT IGNORE INTO APIRUN_USER(" +
                                            "LAST_NAME," +
                                            "FIRST_NAME," +
                                            "EMAIL," +
                                            "TEAM," +
                                            "PASSWORD," +
                                            "PHONE_NUMBER," +
                                            "USER_GROUP," +
                                            "CREATED_DATE)");
                    sbStatement.Append(" VALUES ");
                    // The last batch ends at the table's row count; each earlier batch ends at the
                    // next multiple of 1000.
                    int maxCount = (i == quotient) ? dt.Rows.Count : (1000 * (i + 1));

                    // Guard Condition을 체크하여 검증 조건을 통과한 모델만 Insert를 수행합니다.
                    for (int j = 1000 * i; j < maxCount; j++)
                    {
                        // 이메일 주소가 입력되지 않은 경우 Insert하지 않고 continue
                        if (string.IsNullOrEmpty(dt.Rows[j]["이메일주소"].ToString()))
                        {
                            // Rows with an empty email column are skipped entirely and add nothing
                            // to the statement.
                            continue;
                        }
                        else
                        {
                            // Each kept row appends one parenthesised tuple followed by a comma.
                            // The shared hash goes in without Esc, and CREATED_DATE is the local
                            // time at which that row is built.
                            sbStatement.Append(" ('" + Esc(dt.Rows[j]["성"].ToString()) + "', " +
                                                    "'" + Esc(dt.Rows[j]["이름"].ToString()) + "', " +
                                                    "'" + Esc(dt.Rows[j]["이메일주소"].ToString()) + "', " +
                                                    "'" + Esc(dt.Rows[j]["조직"].ToString()) + "', "
                                                + "'" + password + "', "
                                                + "'" + Esc(dt.Rows[j]["연락처"].ToString()) + "', "
                                                + "'" + Esc(dt.Rows[j]["역할"].ToString()) + "'"
                                                   + ",'" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "'" +  
                                                   "),");
                            seq = j;
                        }     
                    }
                    // A batch in which every row lacked an email, or the empty last batch from an
                    // exact multiple of 1000, leaves the statement ending in " VALUES ". Such a
                    // batch is skipped so that no incomplete INSERT is sent.
                    if (sbStatement.ToString().EndsWith(" VALUES "))
                    {
                        continue;
                    }
                    // The connection is opened for each batch, and the command is disposed at the
                    // end of each loop pass. No transaction is used, so batches that ran before a
                    // later failure stay in the table.
                    await _dbContext.OpenConnection();
                    using var command = _dbContext.Connection.CreateCommand();
                    // TrimEnd removes the comma left after the last tuple.
                    command.CommandText = sbStatement.ToString().TrimEnd(',');

                    await command.ExecuteNonQueryAsync();
                }
                // The connection is closed once, after the final batch.
                await _dbContext.CloseConnection();

                _logger.LogInformation("ImportDBToUserList : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("ImportDBToTestInfo Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                _logger.LogInformation("ImportDBToTestInfo : Failed");
                throw;
            }

            return true;
        }

        /// <summary>
        /// Returns chat messages for the current user. The query used depends on whether that user
        /// is the support account found by name.
        /// </summary>
        public async Task<List<ChatMessage>> GetConverationAsync(string currentUserId, string contactId)
        {
            _logger.LogInformation("GetConverationAsync : Started");

            List<ChatMessage> modelList = new();
            string statement = string.Empty;

            try
            {
                // Looks up the id of the user whose last and first name equal these two literals.
                // If no such user exists the result is an empty string, so the support branch is
                // then taken only when currentUserId is also empty.
                string supportId = await GetIdByFullNameAsync("기", "술지원");
             
                // For the support account, contactId is ignored and every message that account has
                // sent is returned, whoever received it.
                if (currentUserId == supportId)
                {
                    statement = "SELECT A.CHAT_MESSAGE_ID AS ID, " +
                               " A.FROM_USERID, " +
                               " A.TO_USERID, " +
                               " (SELECT CONCAT(LAST_NAME, FIRST_NAME) FROM APIRUN_USER WHERE USER_ID = A.FROM_USERID) AS FROM_FULLNAME, " +
                               " (SELECT CONCAT(LAST_NAME, FIRST_NAME) FROM APIRUN_USER WHERE USER_ID = A.TO_USERID) AS TO_FULLNAME, " +
                               " A.TO_USERID, " +
                               " A.MESSAGE, " +
                               " A.CREATED_DATE " +
                               " FROM APIRUN_CHAT_MESSAGE A WHERE A.FROM_USERID = '" + Esc(currentUserId) + "'";
                }
                else
                {
                    // For any other user, messages in both directions between the two users are
                    // returned. Sender and receiver full names come from correlated subqueries and
                    // turn into empty strings when the user row no longer exists.
                    statement = "SELECT A.CHAT_MESSAGE_ID AS ID, " +
                               " A.FROM_USERID, " +
                               " A.TO_USERID, " +
                               " (SELECT CONCAT(LAST_NAME, FIRST_NAME) FROM APIRUN_USER WHERE USER_ID = A.FROM_USERID) AS FROM_FULLNAME, " +
                               " (SELECT CONCAT(LAST_NAME, FIRST_NAME) FROM APIRUN_USER WHERE USER_ID = A.TO_USERID) AS TO_FULLNAME, " +
                               " A.TO_USERID, " +
                               " A.MESSAGE, " +
                               " A.CREATED_DATE " +
                               " FROM APIRUN_CHAT_MESSAGE A WHERE (A.FROM_USERID = '" + Esc(currentUserId) + "' AND A.TO_USERID = '" + Esc(contactId) + "')" + 
                               " OR (A.FROM_USERID = '" + Esc(contactId) + "' AND A.TO_USERID = '" + Esc(currentUserId) + "')";
                }
                _logger.LogInformation("GetConverationAsync statement :" + statement);

                // Neither query has ORDER BY, so messages arrive in whatever order the server
                // returns them; callers that need chronological order must sort by CreatedDate.
                using (var dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (System.Data.DataRow row in dt.Rows)
                        {
                            ChatMessage model = new()
                            {
                                Id = row["ID"].ToString(),
                                FromUserId = row["FROM_USERID"].ToString(),
                                ToUserId = row["TO_USERID"].ToString(),
                                Message = row["MESSAGE"].ToString(),
                                FromFullName = row["FROM_FULLNAME"].ToString(),
                                ToFullName = row["TO_FULLNAME"].ToString(),
                                CreatedDate = row["CREATED_DATE"].ToString()
                            };
                            modelList.Add(model);
                        }
                    }
                }
                _logger.LogInformation("GetConverationAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetConverationAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return modelList;
        }

        /// <summary>
        /// Stores one chat message in its own transaction and returns true once it is committed.
        /// </summary>
        public async Task<bool> SaveMessageAsync(ChatMessage message)
        {
            _logger.LogInformation("SaveMessageAsync : Started");

            await _dbContext.OpenConnection();
            using (var command = _dbContext.Connection.CreateCommand())
            using (var myTrans = _dbContext.Connection.BeginTransaction())
            {
                command.Connection = _dbContext.Connection;
                command.Transaction = myTrans;

                try
                {
                    // CREATED_DATE is taken as text from the message object, not from the server
                    // clock, so its format must be one MySQL accepts for that column.
                    string statement = "INSERT INTO APIRUN_CHAT_MESSAGE( " +
                                 " FROM_USERID, " +
                                 " TO_USERID, " +
                                 " MESSAGE, " +
                                 " CREATED_DATE) " +
                                 "VALUES('" + Esc(message.FromUserId) + "', " +
                                 " '" + Esc(message.ToUserId) + "', " +
                                 " '" + Esc(message.Message) + "', " +
                                 " '" + Esc(message.CreatedDate) + "')";
                    _logger.LogInformation("SaveMessageAsync statement :" + statement);

                    command.CommandText = statement;

                    await command.ExecuteNonQueryAsync();

                    myTrans.Commit();

                    _logger.LogInformation("SaveMessageAsync : Ended");

                    // Returning from inside try still runs finally, so the connection is closed
                    // before the caller receives true.
                    return true;
                }
                catch (Exception ex)
                {
                    _logger.LogError("SaveMessageAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                    myTrans.Rollback();
                    throw;
                }
                finally
                {
                    await _dbContext.CloseConnection();
                }
            }
        }

        /// <summary>
        /// Lists active users for one team, or for all teams when team is null, empty or "All".
        /// </summary>
        public async Task<List<User>> GetUsersAsync(string team)
        {
            _logger.LogInformation("GetUsersAsync : Started");
            List<User> userList = new();

            try
            {
                string statement = "SELECT USER_ID AS ID,  TEAM, " +
                                   " LAST_NAME, " +
                                   " FIRST_NAME, " +
                                   " USER_GROUP, " +
                                   " EMAIL, " +
                                   " ACTIVE " +
                                   " FROM APIRUN_USER WHERE 1 = 1";
                if (!string.IsNullOrEmpty(team) && team != "All")
                {
                    statement += " AND TEAM = '" + Esc(team) + "'";
                }
                // Inactive users are always left out here, unlike GetAllAsync, which returns users
                // with any ACTIVE value.
                statement += " AND ACTIVE = 'Y'";

                _logger.LogInformation("GetUsersAsync statement :" + statement);

                using (var dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (System.Data.DataRow row in dt.Rows)
                        {
                            User user = new()
                            {
                                Id = row["ID"].ToString(),
                                Team = row["TEAM"].ToString(),
                                LastName = row["LAST_NAME"].ToString(),
                                FirstName = row["FIRST_NAME"].ToString(),
                                FullName = row["LAST_NAME"].ToString() + row["FIRST_NAME"].ToString(),
                                Email = row["EMAIL"].ToString(),
                                UserGroup = row["USER_GROUP"].ToString(),
                                Active = row["ACTIVE"].ToString()
                            };
                            userList.Add(user);
                        }
                    }
                }
                // The Ended and Error messages of this method are logged under the GetAllAsync
                // label.
                _logger.LogInformation("GetAllAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetAllAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return userList;
        }

        /// <summary>
        /// Writes only the refresh token, its expiry and UPDATED_DATE for a user id and leaves the
        /// profile columns alone. SaveAsync also writes the token, but only together with the whole
        /// profile.
        /// </summary>
        public async Task<bool> SaveTokenAsync(string id, User user)
        {
            _logger.LogInformation("SaveTokenAsync : Started");

            await _dbContext.OpenConnection();
            using (var command = _dbContext.Connection.CreateCommand())
            {
                var myTrans = _dbContext.Connection.BeginTransaction();

                command.Connection = _dbContext.Connection;
                command.Transaction = myTrans;

                try
                {
                    // Unlike SaveAsync, a null or empty token is still written, storing '' in both
                    // columns, so this call can also clear them.
                    string statement = "UPDATE APIRUN_USER SET REFRESHTOKEN = '" + Esc(user.RefreshToken) + "'" +
                                      " ,REFRESHTOKENEXPIRYTIME = '" + Esc(user.RefreshTokenExpiryTime) + "'" +
                                      " ,UPDATED_DATE = '" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "' " +
                                      "WHERE USER_ID = '" + Esc(id) + "'";
                    command.CommandText = statement;

                    await command.ExecuteNonQueryAsync();
                    // The masked statement is logged only after the update succeeds.
                    _logger.LogInformation("SaveTokenAsync statement : " + (string.IsNullOrEmpty(user.RefreshToken) ? statement : statement.Replace(Esc(user.RefreshToken), "****")));

                    myTrans.Commit();

                    _logger.LogInformation("SaveTokenAsync : Ended");
                }
                catch (Exception ex)
                {
                    _logger.LogError("SaveTokenAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                    throw;
                }
                finally
                {
                    await _dbContext.CloseConnection();
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the USER_ID for an exact last-name and first-name match, or an empty string if
        /// there is none; with several matches the last row returned wins. GetConverationAsync
        /// calls it to find the support account.
        /// </summary>
        public async Task<string> GetIdByFullNameAsync(string lastName, string firstName)
        {
            _logger.LogInformation("GetIdByFullNameAsync : Started");

            string id = string.Empty;

            try
            {
                string statement = "SELECT USER_ID FROM APIRUN_USER " +
                                   " WHERE LAST_NAME = '" + Esc(lastName) + "' " +
                                   " AND FIRST_NAME = '" + Esc(firstName) + "'";
                // The statement is logged under the GetEmailAsync label.
                _logger.LogInformation("GetEmailAsync statement : {statement}", statement);

                using var dt = await _dbContext.Dt(statement);
                if (dt.Rows.Count > 0)
                {
                    foreach (System.Data.DataRow row in dt.Rows)
                    {
                        id = row["USER_ID"].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetIdByFullNameAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                _logger.LogInformation("GetIdByFullNameAsync: Failed");
                throw;
            }

            _logger.LogInformation("GetIdByFullNameAsync : Ended");

            return id;

        }

        /// <summary>
        /// Deletes a single chat message by its id in its own transaction, rolling back and
        /// rethrowing on failure.
        /// </summary>
        public async Task<bool> DeleteMessageAsync(string id)
        {
            _logger.LogInformation("DeleteMessageAsync : Started");

            await _dbContext.OpenConnection();
            using (var command = _dbContext.Connection.CreateCommand())
            using (var myTrans = _dbContext.Connection.BeginTransaction())
            {
                command.Connection = _dbContext.Connection;
                command.Transaction = myTrans;

                try
                {
                    command.CommandText = "DELETE FROM APIRUN_CHAT_MESSAGE " +
                                          " WHERE CHAT_MESSAGE_ID = '" + Esc(id) + "'";
                    _logger.LogInformation("DeleteMessageAsync statement1 : " + command.CommandText);
                    await command.ExecuteNonQueryAsync();

                    myTrans.Commit();

                    _logger.LogInformation("DeleteMessageAsync : Ended");
                }
                catch (Exception ex)
                {
                    _logger.LogError("DeleteMessageAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                    myTrans.Rollback();
                    throw;
                }
                finally
                {
                    await _dbContext.CloseConnection();
                }
            }
            return true;
        }

        /// <summary>
        /// Deletes, in a single transaction, the messages that one user sent to another.
        /// </summary>
        public async Task<bool> DeleteMessageAllAsync(string currentUserId, string contactId)
        {
            _logger.LogInformation("DeleteAsync : Started");

            await _dbContext.OpenConnection();
            using (var command = _dbContext.Connection.CreateCommand())
            using (var myTrans = _dbContext.Connection.BeginTransaction())
            {
                command.Connection = _dbContext.Connection;
                command.Transaction = myTrans;

                try
                {
                    // Only messages sent from currentUserId to contactId are deleted. Messages
                    // from contactId remain, so GetConverationAsync still returns them for a user
                    // who is not the support account.
                    command.CommandText = "DELETE FROM APIRUN_CHAT_MESSAGE " +
                                          " WHERE FROM_USERID = '" + Esc(currentUserId) + "' AND TO_USERID = '" + Esc(contactId) + "'";
                    _logger.LogInformation("DeleteAsync statement1 : " + command.CommandText);
                    await command.ExecuteNonQueryAsync();

                    myTrans.Commit();

                    _logger.LogInformation("DeleteAsync : Ended");
                }
                catch (Exception ex)
                {
                    _logger.LogError("DeleteAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                    myTrans.Rollback();
                    throw;
                }
                finally
                {
                    await _dbContext.CloseConnection();
                }
            }
            return true;
        }

        /// <summary>
        /// Lists the favorites for one tester and reference, newest id first.
        /// </summary>
        public async Task<List<Favorite>> GetFavoriteAsync(string reference, string tester)
        {
            List<Favorite> modelList = new();

            try
            {
                string statement = "SELECT A.FAVORITE_ID As ID ," +
                                          "A.NAME As NAME ," +
                                          "A.TESTER As TESTER ," +
                                          "A.REFERENCE As REFERENCE ," +
                                          "A.ITEM As ITEM ," +
                                          "A.NOTIFICATION AS NOTIFICATION " +
                                          "FROM APIRUN_FAVORITE A " +
                                          "WHERE A.TESTER = '" + Esc(tester) + "' AND A.REFERENCE = '" + Esc(reference) + "' " +
                                          "ORDER BY FAVORITE_ID DESC ";
                _logger.LogInformation("GetFavoriteAsync statement1 : " + statement);
                using (var dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (System.Data.DataRow row in dt.Rows)
                        {
                            // Convert.ToBoolean needs the column's string form to be "True" or
                            // "False" in any case. Any other text, such as "1", throws
                            // FormatException and fails the whole call.
                            Favorite model = new()
                            {
                                Id = row["ID"].ToString(),
                                Name = row["NAME"].ToString(),
                                Tester = row["TESTER"].ToString(),
                                Reference = row["REFERENCE"].ToString(),
                                Item = row["ITEM"].ToString(),
                                Notification = Convert.ToBoolean(row["NOTIFICATION"].ToString())
                            };
                            modelList.Add(model);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetFavoriteAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return modelList;
        }

        /// <summary>
        /// Counts the favorites for the same tester and reference filter as GetFavoriteAsync,
        /// returning 0 when there are none.
        /// </summary>
        public async Task<int> GetFavoriteCountAsync(string reference, string tester)
        {
            _logger.LogInformation("GetFavoriteCountAsync : Started");

            int count = 0;

            try
            {
                // The alias count is the column the parse below reads.
                string statement = "SELECT IFNULL(COUNT(FAVORITE_ID),0) As count FROM APIRUN_FAVORITE A WHERE A.TESTER = '" + Esc(tester) + "' AND A.REFERENCE = '" + Esc(reference) + "'";

                // Logged under the CountAsync label.
                _logger.LogInformation("CountAsync statement : " + statement);

                using (var dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0)
                    {
                        count = int.Parse(dt.Rows[0]["count"].ToString());
                    }
                }
                _logger.LogInformation("GetFavoriteCountAsync : Ended");
            }
            catch (Exception ex)
            {
                _logger.LogError("GetFavoriteCountAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            return count;
        }

        /// <summary>
        /// Inserts a favorite and returns an id read back inside the same transaction.
        /// </summary>
        public async Task<int> AddFavoriteAsync(Favorite model)
        {
            _logger.LogInformation("AddAsync : Started");

            int maxId = 0;

            await _dbContext.OpenConnection();
            using (var command = _dbContext.Connection.CreateCommand())
            using (var myTrans = _dbContext.Connection.BeginTransaction())
            {
                command.Connection = _dbContext.Connection;
                command.Transaction = myTrans;

                try
                {
                    // The boolean is written as an unquoted 1 or 0 literal.
                    int notification = model.Notification ? 1 : 0;
                    command.CommandText = "INSERT INTO APIRUN_FAVORITE(NAME,TESTER, REFERENCE, ITEM, NOTIFICATION, CREATED_DATE) " +
                                    "VALUES('" + Esc(model.Name) + "', " +
                                    "'" + Esc(model.Tester) + "', " +
                                    "'" + Esc(model.Reference) + "', " +
                                    "'" + Esc(model.Item) + "'," +
                                    notification.ToString() + "," +
                                    "'" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "')";
                    _logger.LogInformation("AddFavorite statement1 : " + command.CommandText);

                    await command.ExecuteNonQueryAsync();

                    // As in AddAsync, this is the highest FAVORITE_ID visible in this transaction
                    // when the query runs. The reader is closed before Commit so the connection is
                    // free for it.
                    command.CommandText = "SELECT MAX(FAVORITE_ID) As id FROM APIRUN_FAVORITE";
                    _logger.LogInformation("AddFavorite statement : " + command.CommandText);
                    using (var mdr1 = command.ExecuteReader())
                    {
                        while (mdr1.Read())
                        {
                            maxId = Convert.ToInt32(mdr1["id"].ToString());
                        }
                        mdr1.Close();
                    }

                    myTrans.Commit();

                    _logger.LogInformation("AddFavorite : Ended");
                }
                catch (Exception ex)
                {
                    _logger.LogError("AddFavorite Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                    myTrans.Rollback();
                    throw;
                }
                finally
                {
                    await _dbContext.CloseConnection();
                }
            }
            return maxId;
        }

        /// <summary>
        /// Deletes one favorite by id in its own transaction, and returns true even when no row
        /// matched.
        /// </summary>
        public async Task<bool> DeleteFavoriteAsync(string id)
        {
            _logger.LogInformation("DeleteFavoriteAsync : Started");

            await _dbContext.OpenConnection();
            using (var command = _dbContext.Connection.CreateCommand())
            using (var myTrans = _dbContext.Connection.BeginTransaction())
            {
                command.Connection = _dbContext.Connection;
                command.Transaction = myTrans;

                try
                {
                    command.CommandText = "DELETE FROM APIRUN_FAVORITE WHERE FAVORITE_ID = '" + Esc(id) + "'";
                    _logger.LogInformation("DeleteFavoriteAsync statement1 : " + command.CommandText);
                    await command.ExecuteNonQueryAsync();

                    myTrans.Commit();

                    _logger.LogInformation("DeleteFavorite : Ended");
                }
                catch (Exception ex)
                {
                    _logger.LogError("DeleteFavoriteAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                    myTrans.Rollback();
                    throw;
                }
                finally
                {
                    await _dbContext.CloseConnection();
                }
            }
            return true;
        }

        /// <summary>
        /// Rewrites every column of the favorite identified by model.Id and rolls back on failure.
        /// </summary>
        public async Task<bool> SaveFavoriteAsync(Favorite model)
        {
            _logger.LogInformation("SaveFavoriteAsync : Started");

            await _dbContext.OpenConnection();
            using (var command = _dbContext.Connection.CreateCommand())
            using (var myTrans = _dbContext.Connection.BeginTransaction())
            {
                command.Connection = _dbContext.Connection;
                command.Transaction = myTrans;

                try
                {
                    int notification = model.Notification ? 1 : 0;

                    // A null text field on the model is stored as '', and UPDATED_DATE is always
                    // set to local time. A model.Id that matches no row changes nothing, yet the
                    // call still returns true.
                    string statement = "UPDATE APIRUN_FAVORITE SET NAME = '" + Esc(model.Name) + "'" +
                                       " ,TESTER = '" + Esc(model.Tester) + "'" +
                                       " ,REFERENCE = '" + Esc(model.Reference) + "'" +
                                       " ,ITEM = '" + Esc(model.Item) + "'" +
                                       " ,NOTIFICATION = " + notification.ToString() +
                                       " ,UPDATED_DATE = '" + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now) + "' " +
                                       "WHERE FAVORITE_ID = '" + Esc(model.Id) + "'";
                    command.CommandText = statement;
                    _logger.LogInformation("SaveFavoriteAsync statement : " + statement);

                    await command.ExecuteNonQueryAsync();

                    myTrans.Commit();

                    _logger.LogInformation("SaveFavoriteAsync : Ended");
                }
                catch (Exception ex)
                {
                    _logger.LogError("SaveFavoriteAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                    myTrans.Rollback();
                    throw;
                }
                finally
                {
                    await _dbContext.CloseConnection();
                }
            }
            return true;
        }
    }
}
