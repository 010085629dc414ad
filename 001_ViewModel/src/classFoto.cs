/*
 * Converts images between System.Drawing images, WPF bitmaps, byte arrays and Base64 text, and
 * stores or fetches the product photo, group photo, logo and user wallpaper. When apps.VersaoWeb
 * is true, most calls go to the web service classes held in the fields; otherwise they run SQL
 * through Npgsql on a connection opened from the StrConn argument. Saving encodes a BitmapFrame to
 * JPEG or PNG bytes, deletes any existing row for the key, then inserts a new one. Reading takes
 * the stored bytes, or decoded Base64 in the web case, and passes them to DecodificarFoto.
 * ExcluirtFotoGrupo goes to the database regardless of apps.VersaoWeb.
 */
using SharedVariables;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ViewModel
{
    public class classFoto
    {
        /// <summary>
        /// Used only by SalvaByteArrayFoto to report a failure.
        /// </summary>
        private Email.EnviaEmailSSL email = new Email.EnviaEmailSSL();
        /// <summary>
        /// Handles product photo insert and delete in the web branches of GravarFoto,
        /// GravarFotoGrupo and ExcluirtFoto; SelectFoto creates its own instance instead.
        /// </summary>
        private ClassWebServiceRestFull.classWebProduto wProduto = new ClassWebServiceRestFull.classWebProduto();


        /// <summary>
        /// Used only by SelectPapelParede to show database errors.
        /// </summary>
        private classAuxiliarTelas Aux = new classAuxiliarTelas();

        /// <summary>
        /// Used only by SelectByteFoto, which returns its result as bytes with no Base64 step.
        /// </summary>
        private ClassWebServiceRestFull.classWebAuxProduto wFotoProduto = new ClassWebServiceRestFull.classWebAuxProduto();

        private ClassWebServiceRestFull.classWebUsuariosSenha wUsuario = new ClassWebServiceRestFull.classWebUsuariosSenha();

        private ClassWebServiceRestFull.classWebConfigGerais wConfigGerais = new ClassWebServiceRestFull.classWebConfigGerais();


        #region Codificar/Decodificar fotos
        /// <summary>
        /// Path is given without an extension, because ".jpg" is appended; a call with
        /// "c:\\fotos\\12" writes c:\fotos\12.jpg. Any input format is re-encoded as JPEG. On
        /// failure the error is sent by email and nothing is thrown, so the caller cannot tell
        /// whether the file was written.
        /// </summary>
        public void SalvaByteArrayFoto(string Path, byte[] bitmap)
        {
            try
            {
                using (System.Drawing.Image image = System.Drawing.Image.FromStream(new MemoryStream(bitmap)))
                {

                    image.Save(Path + ".jpg", System.Drawing.Imaging.ImageFormat.Jpeg);   //-----Save file  
                }

            }
            catch (Exception ee)
            {
                email.EnviaErro("classFoto - SalvaByteArrayFoto()", ee.ToString());
            }

        }

        /// <summary>
        /// Returns the raw file bytes with no decoding, or null when the file does not exist.
        /// </summary>
        public byte[] GetByteArrayFoto(string Path)
        {
            if (File.Exists(Path))
            {

                return File.ReadAllBytes(Path);
            }
            else return null;

        }


        /// <summary>
        /// A missing file returns null before any read, and any read or decode error is caught and
        /// also returns null.
        /// </summary>
        public BitmapImage ByteArrayToBitmapImage(string Path)
        {
            try
            {
                if (!File.Exists(Path)) return null;

                byte[] bytes = File.ReadAllBytes(Path);

                MemoryStream ms = new MemoryStream(bytes);

                BitmapImage Image = new BitmapImage();
                Image.BeginInit();
                Image.StreamSource = ms;
                Image.EndInit();
                return Image;

            }
            catch
            {
                return null;
            }

        }
        /// <summary>
        /// Passes the GDI+ bitmap to WPF by saving it as BMP into memory and decoding that stream.
        /// </summary>
        public BitmapImage ConvertBitmap(System.Drawing.Bitmap bitmap)
        {

            MemoryStream memory = new MemoryStream();

            bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Bmp);


            BitmapImage _system_over_service_1 = new BitmapImage();
            _system_over_service_1.BeginInit();
            // Save leaves the stream position at its end; rewinding is needed, or the decoder
            // would start reading at the end of the stream.
            memory.Seek(0, SeekOrigin.Begin);
            _system_over_service_1.StreamSource = memory;
            _system_over_service_1.EndInit();
            return _system_over_service_1;
        }

        /// <summary>
        /// With CacheOption set to OnLoad, EndInit reads the whole stream into the bitmap. That is
        /// why the using block can dispose the stream before the bitmap is returned.
        /// </summary>
        public ImageSource ToImageSource(System.Drawing.Image image, System.Drawing.Imaging.ImageFormat imageFormat)
        {
            BitmapImage bitmap = new BitmapImage();

            using (MemoryStream stream = new MemoryStream())
            {
                image.Save(stream, imageFormat);
                stream.Seek(0, SeekOrigin.Begin);

                bitmap.BeginInit();
                bitmap.StreamSource = stream;
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.EndInit();
            }

            return bitmap;
        }


        /// <summary>
        /// Any failure returns null. A null array makes the MemoryStream constructor throw, so a
        /// missing database row, where ExecuteScalar gives null, also comes back as null here.
        /// </summary>
        public BitmapImage DecodificarFoto(byte[] foto)
        {
            try
            {
                MemoryStream strmImg = new MemoryStream(foto);
                BitmapImage Image = new BitmapImage();
                Image.BeginInit();
                Image.StreamSource = strmImg;
                Image.EndInit();
                return Image;

            }
            catch
            {
                return null;
            }

        }
        /// <summary>
        /// The stream is deliberately left undisposed, because a GDI+ image created from a stream
        /// needs that stream for its whole lifetime.
        /// </summary>
        public System.Drawing.Image ImageWpfToGDI(ImageSource image)
        {
            MemoryStream ms = new MemoryStream();

            BmpBitmapEncoder enc = new BmpBitmapEncoder();
            enc.Frames.Add(BitmapFrame.Create(image as BitmapSource));
            enc.Save(ms);


            ms.Flush();

            return System.Drawing.Image.FromStream(ms);
        }

        /// <summary>
        /// Converte BitmapImage para Bitmap
        /// </summary>
        /// <param name="bitmapImage"></param>
        /// <returns></returns>
        public System.Drawing.Bitmap BitmapImage2Bitmap(BitmapImage bitmapImage)
        {
            // fonte: https://stackoverflow.com/questions/38135103/c-sharp-bitmapimage-to-bitmap

            using (MemoryStream outStream = new MemoryStream())
            {
                // The Bitmap built on outStream depends on that stream; copying it into a second
                // Bitmap gives one that does not, so the using block can dispose the stream.
                BitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapImage));
                enc.Save(outStream);
                System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(outStream);

                return new System.Drawing.Bitmap(bitmap);
            }
        }

        /// <summary>
        /// Re-encodes the frame as JPEG and returns the encoded bytes.
        /// </summary>
        public byte[] jpgCodificarFoto(BitmapFrame foto)
        {
            MemoryStream strmImg = new MemoryStream();
            JpegBitmapEncoder encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(foto));
            encoder.Save(strmImg);

            Byte[] imgData = strmImg.ToArray();

            return imgData;

        }

        /// <summary>
        /// Same as jpgCodificarFoto but with PNG, which keeps exact pixels and transparency.
        /// </summary>
        public byte[] pngCodificarFoto(BitmapFrame foto)
        {
            MemoryStream strmImg = new MemoryStream();
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(foto));
            encoder.Save(strmImg);

            Byte[] imgData = strmImg.ToArray();

            return imgData;

        }


        /// <summary>
        /// PNG encoding like pngCodificarFoto, but it accepts any BitmapSource rather than only a
        /// BitmapFrame.
        /// </summary>
        public byte[] getByte(BitmapSource img)
        {
            MemoryStream strmImg = new MemoryStream();
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(img));
            encoder.Save(strmImg);

            Byte[] imgData = strmImg.ToArray();

            return imgData;
        }

        public byte[] ImageToByte(System.Drawing.Image img)
        {
            System.Drawing.ImageConverter converter = new System.Drawing.ImageConverter();

            return (byte[])converter.ConvertTo(img, typeof(byte[]));
        }

        /// <summary>
        /// Formato is compared in lower case, so "JPG" and "jpg" match. Any value other than jpg,
        /// jpeg or png leaves ba null, and DecodificarFoto then returns null. A null Formato throws
        /// from ToLower.
        /// </summary>
        public BitmapImage BitmapFrameToBitmapImage(BitmapFrame imagem, string Formato)
        {
            Byte[] ba = null;
            switch (Formato.ToLower())
            {
                case "jpg":
                    ba = jpgCodificarFoto(imagem);
                    break;

                case "jpeg":
                    ba = jpgCodificarFoto(imagem);
                    break;

                case "png":
                    ba = pngCodificarFoto(imagem);
                    break;

            }

            return DecodificarFoto(ba);
        }

        /// <summary>
        /// Saving with image.RawFormat keeps the file's own encoding. The using block releases the
        /// file, which FromFile keeps open while the image exists.
        /// </summary>
        public string ConvertImagToBase64(string path)
        {
            using (System.Drawing.Image image = System.Drawing.Image.FromFile(path))
            {
                using (MemoryStream m = new MemoryStream())
                {
                    image.Save(m, image.RawFormat);

                    byte[] imageBytes = m.ToArray();
                    return Convert.ToBase64String(imageBytes);
                }
            }
        }
        
        public string ConvertArrayToBase64(Byte[] myArray)
        {
            return Convert.ToBase64String(myArray);
        }


        #endregion
        #region Logo
        /// <summary>
        /// Gets the logo of the single config_gerais row with id 1. Any database error, and a value
        /// that is not a byte array, returns null without a report.
        /// </summary>
        public async Task<byte[]> SelectLogo(string StrConn)
        {

            if (apps.VersaoWeb)
            {
                return await wConfigGerais.SelectLogoMarca();
            }
            else
            {
                using (Npgsql.NpgsqlConnection Conex1 = new Npgsql.NpgsqlConnection(StrConn))
                {
                    try
                    {
                        Conex1.Open();

                        Npgsql.NpgsqlCommand Cmd1 = new Npgsql.NpgsqlCommand("SELECT logo from config_gerais where id ='1'", Conex1);

                        byte[] Foto = (byte[])Cmd1.ExecuteScalar();

                        return Foto;
                    }
                    catch (Exception ex1)
                    {
                         
                        return null;
                    }
                }
            }

        }
        #endregion Logo
        #region Selecionar foto respectiva para usar em outra tela
        /// <summary>
        /// Returns raw photo bytes for use in another screen; with no row, ExecuteScalar yields
        /// null, so the method returns null.
        /// </summary>
        public async Task<byte[]> SelectByteFoto(int Id_Produto, string StrConn)
        {
            if (apps.VersaoWeb)
            {
                return await wFotoProduto.SelectFotoProduto(Id_Produto.ToString());
            }
            else
            {
                using (Npgsql.NpgsqlConnection Conex1 = new Npgsql.NpgsqlConnection(StrConn))
                {
                    try
                    {
                        Conex1.Open();

                        Npgsql.NpgsqlCommand Cmd1 = new Npgsql.NpgsqlCommand("SELECT foto from produto_foto where id_produto = @id_produto", Conex1);
                        Cmd1.Parameters.AddWithValue("id_produto", Id_Produto);

                        return (byte[])Cmd1.ExecuteScalar();
                    }
                    catch (Exception ex1)
                    {
                        return null;
                    }
                }
            }
        }
        #endregion
        #region Gravar foto do produto
        /// <summary>
        /// Draws the file's image stretched into a box inset by margin on every side, so aspect
        /// ratio is not kept. With width 200, height 100 and margin 10, the image fills 180×80 at
        /// (10,10) inside a 200×100 canvas. A margin of half the width or height or more gives a
        /// negative size, which Rect rejects.
        /// </summary>
        public BitmapFrame CreateResizedImage(string FileName, int width, int height, int margin)
        {
            // OnLoad makes the image read the whole stream during EndInit, so the file is closed
            // before the method returns.
            Stream fs = File.Open(FileName, FileMode.Open);
            BitmapImage bmp = new BitmapImage();

            bmp.BeginInit();
            bmp.CacheOption = BitmapCacheOption.OnLoad;
            bmp.StreamSource = fs;
            bmp.EndInit();
            fs.Dispose();
            Rect rect = new Rect(margin, margin, width - margin * 2, height - margin * 2);

            DrawingGroup dg = new DrawingGroup();
            RenderOptions.SetBitmapScalingMode(dg, BitmapScalingMode.HighQuality);
            dg.Children.Add(new ImageDrawing(bmp, rect));

            DrawingVisual dv = new DrawingVisual();

            using (DrawingContext dc = dv.RenderOpen())
            {
                dc.DrawDrawing(dg);
            }

            // At 96 DPI one WPF unit is one pixel, so the rect above maps directly to pixel
            // positions.
            RenderTargetBitmap resizedImage = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Default);
            resizedImage.Render(dv);

            return BitmapFrame.Create(resizedImage);
        }

        /// <summary>
        /// Same drawing as the file overload, for an image that is already loaded.
        /// </summary>
        public BitmapFrame CreateResizedImage(ImageSource imgsrc, int width, int height, int margin)
        {
            Rect rect = new Rect(margin, margin, width - margin * 2, height - margin * 2);

            DrawingGroup dg = new DrawingGroup();
            RenderOptions.SetBitmapScalingMode(dg, BitmapScalingMode.HighQuality);
            dg.Children.Add(new ImageDrawing(imgsrc, rect));

            DrawingVisual dv = new DrawingVisual();

            using (DrawingContext dc = dv.RenderOpen())
            {
                dc.DrawDrawing(dg);
            }

            RenderTargetBitmap resizedImage = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Default);
            resizedImage.Render(dv);

            return BitmapFrame.Create(resizedImage);
        }


        /// <summary>
        /// Keeps aspect ratio, fitting to newWidth first and then capping at maxHeight. Take a
        /// 4000×3000 source with newWidth 800 and maxHeight 500: the height would be 3000*800/4000
        /// = 600, which is over 500, so the width becomes 4000*500/3000 = 666 in integer division,
        /// and the height becomes 500. With onlyResizeIfWider set, a 600-wide source keeps a width
        /// of 600 rather than being enlarged.
        /// </summary>
        public void ResizeImageSalveFile(string originalFile, string newFile, int newWidth, int maxHeight, bool onlyResizeIfWider)
        {
            System.Drawing.Image FullsizeImage = System.Drawing.Image.FromFile(originalFile);
            FullsizeImage.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipNone);
            FullsizeImage.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipNone);

            if (onlyResizeIfWider)
            {
                if (FullsizeImage.Width <= newWidth)
                {
                    newWidth = FullsizeImage.Width;
                }
            }

            int newHeight = FullsizeImage.Height * newWidth / FullsizeImage.Width;
            if (newHeight > maxHeight)
            {
                // Resize with height instead
                newWidth = FullsizeImage.Width * maxHeight / FullsizeImage.Height;
                newHeight = maxHeight;
            }

            System.Drawing.Image NewImage = FullsizeImage.GetThumbnailImage(newWidth, newHeight, null, IntPtr.Zero);

            // Clear handle to original file so that we can overwrite it if necessary
            FullsizeImage.Dispose();

            // Save resized picture
            NewImage.Save(newFile);
        }


        /// <summary>
        /// Same sizing as the file overload, with the source first converted to a GDI+ image
        /// through ImageWpfToGDI.
        /// </summary>
        public void ResizeImageSalveFile(ImageSource imgsrc, string newFile, int newWidth, int maxHeight, bool onlyResizeIfWider)
        {
            System.Drawing.Image FullsizeImage = ImageWpfToGDI(imgsrc);
            FullsizeImage.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipNone);
            FullsizeImage.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipNone);

            if (onlyResizeIfWider)
            {
                if (FullsizeImage.Width <= newWidth)
                {
                    newWidth = FullsizeImage.Width;
                }
            }

            int newHeight = FullsizeImage.Height * newWidth / FullsizeImage.Width;
            if (newHeight > maxHeight)
            {
                // Resize with height instead
                newWidth = FullsizeImage.Width * maxHeight / FullsizeImage.Height;
                newHeight = maxHeight;
            }

            System.Drawing.Image NewImage = FullsizeImage.GetThumbnailImage(newWidth, newHeight, null, IntPtr.Zero);

            // Clear handle to original file so that we can overwrite it if necessary
            FullsizeImage.Dispose();

            // Save resized picture
            NewImage.Save(newFile);
        }

        /// <summary>
        /// Encodes the frame by format and stores it, replacing any existing photo for the product.
        /// Format matching ignores case: only "JPG", "JPEG" and "PNG" produce bytes. Any other
        /// value leaves newFoto null before it is saved.
        /// </summary>
        public async Task<bool> GravarFoto(BitmapFrame imgsrc, string StrConn, int Id_produto, string Formato)
        {

            byte[] newFoto = null;
            if (Formato.Equals("JPG", StringComparison.OrdinalIgnoreCase) || (Formato.Equals("JPEG", StringComparison.OrdinalIgnoreCase)))
                newFoto = this.jpgCodificarFoto(imgsrc);
            else if (Formato.Equals("PNG", StringComparison.OrdinalIgnoreCase))
                newFoto = this.pngCodificarFoto(imgsrc);


            // In this branch, Formato must be one of the accepted values, because
            // Convert.ToBase64String throws on the null array any other value leaves.
            if (apps.VersaoWeb)
            {
                return await wProduto.InsertFotoProd(ConvertArrayToBase64(newFoto), Id_produto.ToString(), Formato);
            }
            else
            {
                // The connection is opened outside the try blocks, so a failure to connect throws
                // instead of returning false.
                using (Npgsql.NpgsqlConnection Conex1 = new Npgsql.NpgsqlConnection(StrConn))
                {
                    Conex1.Open();

                    String INSERT = "insert into produto_foto (id_produto, foto, formato) values (@id_produto, @foto, @formato) ";
                    try
                    {
                        // The existence check runs on a second connection, and ExcluirtFoto opens
                        // a third. The first ExcluirtFoto call removes every row for the product,
                        // so later passes of the loop find nothing more to delete.
                        using (Npgsql.NpgsqlConnection Conex2 = new Npgsql.NpgsqlConnection(StrConn))
                        {
                            Conex2.Open();

                            // se achar algum registro antigo, deleta e cria outro
                            using (Npgsql.NpgsqlCommand Cmd1 = new Npgsql.NpgsqlCommand("SELECT id_produto from produto_foto where id_produto = @id_produto", Conex2))
                            {
                                Cmd1.Parameters.AddWithValue("id_produto", Id_produto);
                                using (Npgsql.NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                                    if (ds1.HasRows)
                                    {
                                        while (ds1.Read())
                                        {
                                            await ExcluirtFoto(Id_produto, StrConn);

                                        }
                                    }
                            }
                        }

                    }
                    catch (Exception ex) { return false; }

                    // The insert runs only after the delete step, so the product is left with one
                    // photo row. The method returns true only when ExecuteNonQuery does not throw.
                    using (Npgsql.NpgsqlCommand pgCom = new Npgsql.NpgsqlCommand(INSERT, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("id_produto", Id_produto);
                        pgCom.Parameters.AddWithValue("foto", newFoto);
                        pgCom.Parameters.AddWithValue("formato", Formato);

                        try
                        {
                            pgCom.ExecuteNonQuery();
                        }
                        catch (Exception ex1) { return false; }


                    }


                    return true;
                }
            }
             
        }

        /// <summary>
        /// Group-photo version of GravarFoto, keyed by id_grupo in produto_grupo_foto, with the
        /// same delete-then-insert order; its format matching is case-sensitive.
        /// </summary>
        public async Task<bool> GravarFotoGrupo(BitmapFrame imgsrc, string StrConn, int id_grupo, string Formato)
        {

            byte[] newFoto = null;
            // Exact-case comparison: "jpg" or "Png" leave newFoto null, unlike GravarFoto.
            if (Formato.Equals("JPG") || (Formato.Equals("JPEG")))
                newFoto = this.jpgCodificarFoto(imgsrc);
            else if (Formato.Equals("PNG"))
                newFoto = this.pngCodificarFoto(imgsrc);


            if (apps.VersaoWeb)
            {
                // Calls the same product insert as GravarFoto, with id_grupo passed where the
                // product id goes.
                return await wProduto.InsertFotoProd(ConvertArrayToBase64(newFoto), id_grupo.ToString(), Formato);
            }
            else
            {
                using (Npgsql.NpgsqlConnection Conex1 = new Npgsql.NpgsqlConnection(StrConn))
                {
                    Conex1.Open();
                    try
                    {
                        using (Npgsql.NpgsqlConnection Conex2 = new Npgsql.NpgsqlConnection(StrConn))
                        {
                            Conex2.Open();

                            // se achar algum registro antigo, deleta e cria outro
                            using (Npgsql.NpgsqlCommand Cmd1 = new Npgsql.NpgsqlCommand("SELECT id_grupo from produto_grupo_foto where id_grupo = @id_grupo", Conex2))
                            {
                                Cmd1.Parameters.AddWithValue("id_grupo", id_grupo);
                                using (Npgsql.NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                                    if (ds1.HasRows)
                                    {
                                        while (ds1.Read())
                                        {
                                            // Each call deletes every row of the group, so only
                                            // the first pass of the loop removes anything.
                                            await ExcluirtFotoGrupo(id_grupo, StrConn);

                                        }
                                    }
                            }
                        }

                    }
                    catch (Exception ex) { return false; }


                    String INSERT = "insert into produto_grupo_foto (id_grupo, foto, formato) values (@id_grupo, @foto, @formato) ";
                    using (Npgsql.NpgsqlCommand pgCom = new Npgsql.NpgsqlCommand(INSERT, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("id_grupo", id_grupo);
                        pgCom.Parameters.AddWithValue("foto", newFoto);
                        pgCom.Parameters.AddWithValue("formato", Formato);

                        try
                        {
                            pgCom.ExecuteNonQuery();
                        }
                        catch (Exception ex1) { return false; }


                    }


                    return true;
                }
            }

        }

        #endregion
        #region Excluir/Deletar

        /// <summary>
        /// Contains no await, so it runs to completion synchronously and returns a finished task.
        /// Any open or delete error gives false.
        /// </summary>
        public async Task<bool> ExcluirtFotoGrupo(int id_grupo, string StrConn)
        {
            using (Npgsql.NpgsqlConnection Conex1 = new Npgsql.NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();


                    String DELETE = "delete from produto_grupo_foto where id_grupo = @id_grupo";
                    using (Npgsql.NpgsqlCommand pgCom = new Npgsql.NpgsqlCommand(DELETE, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("id_grupo", id_grupo);

                        pgCom.ExecuteNonQuery();
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Deletes every photo row for the product in one statement; in web mode, the web service's
        /// result is returned as is.
        /// </summary>
        public async Task<bool> ExcluirtFoto(int Id_Produto, string StrConn)
        {

            if (apps.VersaoWeb)
            {
                return (await wProduto.DeleteFotoProduto(Id_Produto.ToString()));
            }
            else
            {
                using (Npgsql.NpgsqlConnection Conex1 = new Npgsql.NpgsqlConnection(StrConn))
                {
                    try
                    {
                        Conex1.Open();


                        String DELETE = "delete from produto_foto where id_produto = @id_produto";
                        using (Npgsql.NpgsqlCommand pgCom = new Npgsql.NpgsqlCommand(DELETE, Conex1))
                        {
                            pgCom.Parameters.AddWithValue("id_produto", Id_Produto);

                            pgCom.ExecuteNonQuery();
                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        return false;
                    }
                }
            }
        }

        #endregion
        #region Selecionar Foto de um Produto, para piscar no código de barras

        public async Task<BitmapImage> SelectFoto(int Id_Produto, string StrConn)
        {

            if (apps.VersaoWeb)
            {
                string myFoto = "";
                // This local instance hides the wProduto field for the rest of the branch.
                ClassWebServiceRestFull.classWebProduto wProduto = new ClassWebServiceRestFull.classWebProduto();
                myFoto = await wProduto.SelectFotoProduto(Id_Produto.ToString());
                // The web service returns the photo as Base64 text. A null or badly formed string
                // throws here, and this branch has no catch.
                byte[] bytes = Convert.FromBase64String(myFoto);
                return DecodificarFoto(bytes);
            }
            else
            {
                using (Npgsql.NpgsqlConnection Conex1 = new Npgsql.NpgsqlConnection(StrConn))
                {
                    try
                    {
                        Conex1.Open();

                        Npgsql.NpgsqlCommand Cmd1 = new Npgsql.NpgsqlCommand("SELECT foto from produto_foto where id_produto = @id_produto", Conex1);
                        Cmd1.Parameters.AddWithValue("id_produto", Id_Produto);

                        // A row with a NULL foto fails the byte[] cast, and that error is caught
                        // and returns null.
                        return DecodificarFoto((byte[])Cmd1.ExecuteScalar());
                    }
                    catch (Exception ex1)
                    {
                        return null;
                    }
                }
            }
        }
        #endregion
        #region Papel de parede da tela principal do mdi

        public async Task<BitmapImage> SelectPapelParede(string StrConn, int idUser)
        {

            if (apps.VersaoWeb)
            {
                string myImage = "";
                myImage = await wUsuario.SelectPapelParedeUser(idUser.ToString());
                // Decoding is outside any try, so a bad Base64 reply from the web service throws
                // to the caller.
                byte[] bytes = Convert.FromBase64String(myImage);
                return DecodificarFoto(bytes);
            }
            else
            {
                using (Npgsql.NpgsqlConnection Conex1 = new Npgsql.NpgsqlConnection(StrConn))
                {
                    try
                    {
                        Conex1.Open();

                        Npgsql.NpgsqlCommand Cmd1 = new Npgsql.NpgsqlCommand("SELECT wallpaper from usuarios where id = @id", Conex1);
                        Cmd1.Parameters.AddWithValue("id", idUser);

                        return DecodificarFoto((byte[])Cmd1.ExecuteScalar());
                    }
                    catch (Exception ex)
                    {
                        // Unlike the photo readers, this one shows the database error through Aux
                        // before returning null.
                        Aux.MessagemErrosPostgres(ex.ToString());
                        return null;
                    }
                }
            }
        }


        /// <summary>
        /// Grava o papel de parede do usuário Id_User
        /// </summary>
        /// <param name="StrConn"></param>
        /// <param name="Id_User"></param>
        /// <param name="varFilePath"></param>
        public async Task<bool> GravarPapelParede(string StrConn, int Id_User, string varFilePath)
        {
            if ( apps.VersaoWeb)
            {
                // The web branch re-encodes the file through System.Drawing in its own format,
                // while the database branch stores the file's bytes unchanged.
                string myImagem = ConvertImagToBase64(varFilePath);

                return await wUsuario.UpdatePapelParede(Id_User.ToString(), myImagem);
            }
            else
            {
                using (Npgsql.NpgsqlConnection Conex1 = new Npgsql.NpgsqlConnection(StrConn))
                {
                    // Opened outside the try, so a connection failure throws; only an
                    // NpgsqlException raised during the update becomes false.
                    Conex1.Open();

                    using (FileStream stream = new FileStream(varFilePath, FileMode.Open, FileAccess.Read))
                    {
                        using (BinaryReader reader = new BinaryReader(stream))
                        {

                            // Reads the whole file in one call, with its length cast to int.
                            var file = reader.ReadBytes((int)stream.Length);



                            using (Npgsql.NpgsqlCommand pgCom = new Npgsql.NpgsqlCommand("update usuarios set wallpaper = :wallpaper where id = :id;", Conex1))
                            {
                                try
                                {
                                    pgCom.Parameters.Add(new Npgsql.NpgsqlParameter("wallpaper", NpgsqlTypes.NpgsqlDbType.Bytea));
                                    pgCom.Parameters.Add(new Npgsql.NpgsqlParameter("id", NpgsqlTypes.NpgsqlDbType.Integer));


                                    // Values are set by index, so they rely on the wallpaper then
                                    // id order used in the Add calls above.
                                    pgCom.Parameters[0].Value = file;
                                    pgCom.Parameters[1].Value = Id_User;

                                    pgCom.ExecuteNonQuery();

                                    return true;
                                }
                                catch (Npgsql.NpgsqlException ex)
                                {

                                    return false;
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

    }

}
